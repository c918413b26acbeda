/*
 * Popup menu entry tying a physio id to a menu item id and name.
 */
namespace Zentevik.CareTouch.Business {

    public class PhysioDataPopupMenuItem : ISimplePopupMenuItem {

        public uint PhysioId { get; set; }

        public int ItemId { get; set; }

        public string Name { get; set; }

    }
}
