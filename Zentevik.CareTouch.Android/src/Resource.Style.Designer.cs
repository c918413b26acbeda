#pragma warning disable 1591

namespace Zentevik.CareTouch.Android {
	public partial class Resource {
		public partial class Style {
			
			// aapt resource value: 0x7f110000
			public const int CareEventThemeSplash = 2131820544;
			
			// aapt resource value: 0x7f110001
			public const int CareTouchAppTheme = 2131820545;
			
			// aapt resource value: 0x7f110002
			public const int CareTouchAppTheme_EventsLightThemeOverlay = 2131820546;
			
			// aapt resource value: 0x7f110003
			public const int CareTouchDark_PopupMenu = 2131820547;
			
			// aapt resource value: 0x7f110004
			public const int FixedWidthFragmentDialogTheme = 2131820548;
			
			// aapt resource value: 0x7f110005
			public const int FullScreenDialogStyle = 2131820549;
			
			// aapt resource value: 0x7f110006
			public const int PhysioNumericControlsPopupWindow_PopupAnimation_AnimController = 2131820550;
			
			// aapt resource value: 0x7f110007
			public const int PopupMenu = 2131820551;
			
			// aapt resource value: 0x7f110008
			public const int ScreenDialogFragmentDialogTheme = 2131820552;
			
			// aapt resource value: 0x7f110009
			public const int TextAppearance_AppCompat_Title = 2131820553;
			
			// aapt resource value: 0x7f11000a
			public const int Theme_AppCompat_Dialog = 2131820554;
			
			// aapt resource value: 0x7f11000b
			public const int Theme_AppCompat_Light_DarkActionBar = 2131820555;
			
			// aapt resource value: 0x7f11000c
			public const int Theme_AppCompat_Light_Dialog = 2131820556;
			
			// aapt resource value: 0x7f11000d
			public const int Theme_AppCompat_Light_NoActionBar = 2131820557;
			
			// aapt resource value: 0x7f11000e
			public const int ThemeOverlay_AppCompat_Dark = 2131820558;
			
			// aapt resource value: 0x7f11000f
			public const int ThemeOverlay_AppCompat_Light = 2131820559;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
