namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// An entry of a popup menu: its menu item id and the text shown.
    /// </summary>
    public interface ISimplePopupMenuItem
    {
        int ItemId { get; }

        string Name { get; }
    }
}
