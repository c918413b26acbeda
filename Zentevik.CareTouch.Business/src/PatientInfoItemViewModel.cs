/*
 * Bindable row of patient details: a label and a value, plus an optional button whose visibility,
 * text and command the creator supplies.
 */
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
    public class PatientInfoItemViewModel : ReactiveObject
    {
        public PatientDetailsKeys ValueType { get; set; }
        [Reactive]
        public string Label { get; set; }
        [Reactive]
        public string Value { get; set; }
        [Reactive]
        public bool IsButtonVisible { get; set; }
        [Reactive]
        public string ButtonText { get; set; }
        /// <summary>
        /// This property is not reactive, so replacing the command raises no change notification.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ButtonCommand { get; set; }
    }
}
