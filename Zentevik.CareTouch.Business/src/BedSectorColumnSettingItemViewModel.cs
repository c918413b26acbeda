/*
 * Holds one selectable column-count option for bed sector settings. Value starts at 1, and the
 * caller sets IsSelected.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;

namespace Zentevik.CareTouch.Business
{
    public class BedSectorColumnSettingItemViewModel : ReactiveObject
    {
        [Reactive]
        public bool IsSelected
        { get; set; }

        [Reactive]
        public int Value
        { get; set; }

        /// <summary>
        /// Not created here; the owner assigns it, and it takes the column count.
        /// </summary>
        public ReactiveCommand<int, Unit> ChangeColumnSettingCommand { get; set; }

        public BedSectorColumnSettingItemViewModel()
        {
            Value = 1;
        }
    }
}
