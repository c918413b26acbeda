namespace Zentevik.CareTouch.Business
{
    public interface ISimplePopupMenuItemClickHandler
    {
        /// <summary>
        /// Returns true when the click was handled.
        /// </summary>
        bool OnPopupMenuItemClicked(ISimplePopupMenuItem menuItem);
    }
}
