/*
 * Represents one selectable bed-sector display choice with a label and selection flag. It starts
 * as Invalid with an empty label until the owner fills it in.
 */
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;

namespace Zentevik.CareTouch.Business
{
    public class BedSectorDisplayTypeItemViewModel : ReactiveObject
    {		
		[Reactive]
        public BedSectorDisplayType DisplayType
        { get; set; }

        [Reactive]
        public bool IsSelected
        { get; set; }

        [Reactive]
        public string Label
        { get; set; }

        /// <summary>
        /// Assigned by the owner and takes the display type to switch to.
        /// </summary>
        public ReactiveCommand<BedSectorDisplayType, Unit> ChangeDisplayCommand { get; set; }

        public BedSectorDisplayTypeItemViewModel()
        {
            DisplayType = BedSectorDisplayType.Invalid;
            Label = string.Empty;
        }
    }
}
