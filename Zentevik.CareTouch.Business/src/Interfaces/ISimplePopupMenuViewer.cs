using System.Collections.ObjectModel;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// A view that can show a popup menu for its view model.
    /// </summary>
    public interface ISimplePopupMenuViewer
    {
        void ShowSimplePopupMenu(ReadOnlyObservableCollection<ISimplePopupMenuItem> items, ISimplePopupMenuItemClickHandler clickHandler);
    }
}
