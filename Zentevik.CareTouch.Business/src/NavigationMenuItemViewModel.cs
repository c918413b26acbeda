using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
	/// <summary>
	/// One navigation menu entry for a screen. Visibility, title and unread count, which is kept as
	/// a string, send change notifications; ScreenType does not.
	/// </summary>
	public class NavigationMenuItemViewModel : ReactiveObject
	{
		public ApplicationScreens ScreenType { get; set; }

		[Reactive]
        public bool IsVisible 
		{ 
			get; set;
		}

        [Reactive]
        public string MenuTitle 
		{ 
			get; set; 
		}

        [Reactive]
        public string UnreadItemsCount { get; set; }
	}
}
