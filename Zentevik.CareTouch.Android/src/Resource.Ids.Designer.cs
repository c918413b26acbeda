#pragma warning disable 1591

namespace Zentevik.CareTouch.Android {
	
	
	/// <summary>
	///  Resource Designer for application 
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource {
		
		public partial class Animation {
			
			// aapt resource value: 0x7f010000
			public const int slide_in_left = 2130771968;
			
			// aapt resource value: 0x7f010001
			public const int slide_in_right = 2130771969;
			
			// aapt resource value: 0x7f010002
			public const int slide_out_left = 2130771970;
			
			// aapt resource value: 0x7f010003
			public const int slide_out_right = 2130771971;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f050000
			public const int alarm_yellow = 2131034112;
			
			// aapt resource value: 0x7f050004
			public const int background = 2131034116;
			
			// aapt resource value: 0x7f050001
			public const int colorBlue5 = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int colorThemeDark = 2131034114;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Dimension {
			
			// aapt resource value: 0x7f060000
			public const int alerts_list_item_height = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int alerts_list_item_text_size = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int event_scale_factor = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int listitem_unit_padding_horizontal = 2131099651;
			
			// aapt resource value: 0x7f060004
			public const int listitem_unit_padding_top = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int medium_padding = 2131099653;
			
			// aapt resource value: 0x7f060006
			public const int msd_touchable_event_size = 2131099654;
			
			// aapt resource value: 0x7f060007
			public const int patient_details_fragment_framelayout_selected_width = 2131099655;
			
			// aapt resource value: 0x7f060008
			public const int patient_details_fragment_framelayout_width = 2131099656;
			
			// aapt resource value: 0x7f060009
			public const int right_bottom_drop_shadow_width = 2131099657;
			
			// aapt resource value: 0x7f06000a
			public const int standard_3x_spacing = 2131099658;
			
			// aapt resource value: 0x7f06000b
			public const int standard_spacing = 2131099659;
			
			// aapt resource value: 0x7f06000c
			public const int too_small_margin = 2131099660;
			
			// aapt resource value: 0x7f06000d
			public const int toolbar_height = 2131099661;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f070000
			public const int busy = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int cancel_icon = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int card_background_aqua = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int card_background_steel_blue_40 = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int cheveron_down = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int cheveronup = 2131165189;
			
			// aapt resource value: 0x7f070006
			public const int close_x = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int down = 2131165191;
			
			// aapt resource value: 0x7f070008
			public const int down_arrow = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int expand_help = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int expander_group_collapsed = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public const int expander_group_expanded = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public const int ic_assignment_collapse = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int ic_assignment_expand = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public const int ic_cancel_selection_24dp = 2131165198;
			
			// aapt resource value: 0x7f07000f
			public const int ic_checkmark_24 = 2131165199;
			
			// aapt resource value: 0x7f070010
			public const int ic_connected = 2131165200;
			
			// aapt resource value: 0x7f070011
			public const int ic_disconnected = 2131165201;
			
			// aapt resource value: 0x7f070012
			public const int ic_group_chat = 2131165202;
			
			// aapt resource value: 0x7f070013
			public const int ic_heart = 2131165203;
			
			// aapt resource value: 0x7f070014
			public const int ic_light_blue = 2131165204;
			
			// aapt resource value: 0x7f070015
			public const int ic_light_green = 2131165205;
			
			// aapt resource value: 0x7f070016
			public const int ic_light_grey = 2131165206;
			
			// aapt resource value: 0x7f070017
			public const int ic_live_view = 2131165207;
			
			// aapt resource value: 0x7f070018
			public const int ic_menu_alert = 2131165208;
			
			// aapt resource value: 0x7f070019
			public const int ic_menu_bed_lift = 2131165209;
			
			// aapt resource value: 0x7f07001a
			public const int ic_menu_bedside = 2131165210;
			
			// aapt resource value: 0x7f07001b
			public const int ic_menu_info = 2131165211;
			
			// aapt resource value: 0x7f07001c
			public const int ic_menu_message = 2131165212;
			
			// aapt resource value: 0x7f07001d
			public const int ic_menu_settings = 2131165213;
			
			// aapt resource value: 0x7f07001e
			public const int ic_menu_testtools = 2131165214;
			
			// aapt resource value: 0x7f07001f
			public const int ic_menu_wesee = 2131165215;
			
			// aapt resource value: 0x7f070020
			public const int ic_messages_attach = 2131165216;
			
			// aapt resource value: 0x7f070021
			public const int ic_month_calendar = 2131165217;
			
			// aapt resource value: 0x7f070022
			public const int ic_patient_clipboard = 2131165218;
			
			// aapt resource value: 0x7f070023
			public const int ic_status_away = 2131165219;
			
			// aapt resource value: 0x7f070024
			public const int ic_status_busy = 2131165220;
			
			// aapt resource value: 0x7f070025
			public const int ic_status_offline = 2131165221;
			
			// aapt resource value: 0x7f070026
			public const int ic_status_online = 2131165222;
			
			// aapt resource value: 0x7f070027
			public const int icon_alert = 2131165223;
			
			// aapt resource value: 0x7f070028
			public const int lab_icon = 2131165224;
			
			// aapt resource value: 0x7f070029
			public const int labs_display = 2131165225;
			
			// aapt resource value: 0x7f07002a
			public const int logo = 2131165226;
			
			// aapt resource value: 0x7f07002b
			public const int offline = 2131165227;
			
			// aapt resource value: 0x7f07002c
			public const int online = 2131165228;
			
			// aapt resource value: 0x7f07002d
			public const int option_columnsone = 2131165229;
			
			// aapt resource value: 0x7f07002e
			public const int option_columnsthree = 2131165230;
			
			// aapt resource value: 0x7f07002f
			public const int option_columnstwo = 2131165231;
			
			// aapt resource value: 0x7f070030
			public const int option_horizontal_bedsector = 2131165232;
			
			// aapt resource value: 0x7f070031
			public const int option_vertical_bedsector = 2131165233;
			
			// aapt resource value: 0x7f070032
			public const int patient_message = 2131165234;
			
			// aapt resource value: 0x7f070033
			public const int physio_numeric_drag_drop_not_selected_background = 2131165235;
			
			// aapt resource value: 0x7f070034
			public const int physio_numeric_drag_drop_selected_numeric_background = 2131165236;
			
			// aapt resource value: 0x7f070035
			public const int play_alert = 2131165237;
			
			// aapt resource value: 0x7f070036
			public const int provider_note_background = 2131165238;
			
			// aapt resource value: 0x7f070037
			public const int right = 2131165239;
			
			// aapt resource value: 0x7f070038
			public const int search_close = 2131165240;
			
			// aapt resource value: 0x7f070039
			public const int selected_wave_border = 2131165241;
			
			// aapt resource value: 0x7f07003a
			public const int settings_alert = 2131165242;
			
			// aapt resource value: 0x7f07003b
			public const int sev_dead = 2131165243;
			
			// aapt resource value: 0x7f07003c
			public const int sev_high = 2131165244;
			
			// aapt resource value: 0x7f07003d
			public const int sev_low = 2131165245;
			
			// aapt resource value: 0x7f07003e
			public const int sev_manual_clear = 2131165246;
			
			// aapt resource value: 0x7f07003f
			public const int sev_medium = 2131165247;
			
			// aapt resource value: 0x7f070040
			public const int severity_dead = 2131165248;
			
			// aapt resource value: 0x7f070041
			public const int severity_high = 2131165249;
			
			// aapt resource value: 0x7f070042
			public const int severity_low = 2131165250;
			
			// aapt resource value: 0x7f070043
			public const int severity_manual_clear = 2131165251;
			
			// aapt resource value: 0x7f070044
			public const int severity_medium = 2131165252;
			
			// aapt resource value: 0x7f070045
			public const int sort_alert_state = 2131165253;
			
			// aapt resource value: 0x7f070046
			public const int sort_patient = 2131165254;
			
			// aapt resource value: 0x7f070047
			public const int sort_room = 2131165255;
			
			// aapt resource value: 0x7f070048
			public const int sort_timestamp = 2131165256;
			
			// aapt resource value: 0x7f070049
			public const int sort_unread = 2131165257;
			
			// aapt resource value: 0x7f07004a
			public const int sort_urgency = 2131165258;
			
			// aapt resource value: 0x7f07004b
			public const int speaker_alert = 2131165259;
			
			// aapt resource value: 0x7f07004c
			public const int star_ic_notselected = 2131165260;
			
			// aapt resource value: 0x7f07004d
			public const int star_ic_selected = 2131165261;
			
			// aapt resource value: 0x7f07004e
			public const int status_offline = 2131165262;
			
			// aapt resource value: 0x7f07004f
			public const int status_offline_dnd = 2131165263;
			
			// aapt resource value: 0x7f070050
			public const int status_online = 2131165264;
			
			// aapt resource value: 0x7f070051
			public const int status_online_dnd = 2131165265;
			
			// aapt resource value: 0x7f070052
			public const int support_cross_color = 2131165266;
			
			// aapt resource value: 0x7f070053
			public const int unselected_wave_border = 2131165267;
			
			// aapt resource value: 0x7f070054
			public const int up_arrow = 2131165268;
			
			// aapt resource value: 0x7f070055
			public const int volume_alert = 2131165269;
			
			// aapt resource value: 0x7f070056
			public const int wifi_icon = 2131165270;
			
			// aapt resource value: 0x7f070057
			public const int wifi_icon_off = 2131165271;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f080000
			public const int acceptButton = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int acceptedNoteTextView = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int acknowledge_button = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int action_accept = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int action_cancel = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int action_clear = 2131230725;
			
			// aapt resource value: 0x7f0800f1
			public const int action_save = 2131230961;
			
			// aapt resource value: 0x7f08012a
			public const int action_select_all = 2131231018;
			
			// aapt resource value: 0x7f080006
			public const int action_search = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int action_sort_events = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int actionSearch = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int add_beds_header_text = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int add_beds_layout = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int additionalTextTextView = 2131230731;
			
			// aapt resource value: 0x7f0800f0
			public const int alarmBannerLayout = 2131230960;
			
			// aapt resource value: 0x7f08000c
			public const int alert_dropdown_image_view = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int alert_icon_image_view = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int alert_image_view = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int alert_linear_layout = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int alert_message_text_view = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int alert_time_text_view = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int all_rights_reserved_text = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int allBedsExpList = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int allRightsReservedTextView = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int app_name_text_view = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int assignedRoleTextView = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int assignments_table = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int assignments_title = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int attach_button = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int AttachedContentLinearLayout = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int AttachedContentTextView = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int bed_label = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int bedCheckbox = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int bedLabel = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int bedLabelTextView = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int bedsExpandableList = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int btnContinue = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int buttonAccept = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int buttonAttach = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int buttonCallback = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int ButtonCancelProviderNote = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int buttonClose = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int buttonEscalate = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int buttonLayout = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int buttonLiveView = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int buttonNavigateToStatus = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int buttonSaveWavestrip = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int ButtonSubmitProviderNote = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int call = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int call_button = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int cancel_button = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int cancelBtn = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int cancelButton = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int cancelSaveWavestripButton = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int cb_checkbox = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int cbxSelect = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int censusResultTextView = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int change_password_button = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int chat = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int chatStatusImage = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int chatTitle = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int child_bedLabel = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int child_infoBtnBg = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int child_patientName = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int child_patientSelectedCheckbox = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int child_rightBorder = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int chkBoxAgree = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int clear_all_button = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int close_button = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int columnCountTitle = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int columnOptionsRecyclerView = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int compose_message_edit_text = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int compose_message_layout = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int ConfigureDeployButton = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int confirm_password_value_input_layout = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int confirm_password_value_input_view = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int connect_button = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int contacts_expandable_list = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int contacts_listitem_callback = 2131230795;
			
			// aapt resource value: 0x7f08004c
			public const int contacts_listitem_checkbox = 2131230796;
			
			// aapt resource value: 0x7f08004d
			public const int contacts_listitem_marker = 2131230797;
			
			// aapt resource value: 0x7f08004e
			public const int contacts_listitem_name = 2131230798;
			
			// aapt resource value: 0x7f08004f
			public const int contacts_zone_expand_image = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int contacts_zone_item_institution_name = 2131230800;
			
			// aapt resource value: 0x7f080051
			public const int contacts_zone_item_name = 2131230801;
			
			// aapt resource value: 0x7f080052
			public const int content = 2131230802;
			
			// aapt resource value: 0x7f080053
			public const int contentContainer = 2131230803;
			
			// aapt resource value: 0x7f080054
			public const int contentView = 2131230804;
			
			// aapt resource value: 0x7f080055
			public const int controlText = 2131230805;
			
			// aapt resource value: 0x7f080056
			public const int conversation_status_view = 2131230806;
			
			// aapt resource value: 0x7f080057
			public const int conversation_title_view = 2131230807;
			
			// aapt resource value: 0x7f080058
			public const int conversationMessage = 2131230808;
			
			// aapt resource value: 0x7f080059
			public const int conversations_list_view = 2131230809;
			
			// aapt resource value: 0x7f08005a
			public const int conversationTimeText = 2131230810;
			
			// aapt resource value: 0x7f08005b
			public const int copyright_text = 2131230811;
			
			// aapt resource value: 0x7f08005c
			public const int copyrightTextView = 2131230812;
			
			// aapt resource value: 0x7f08005d
			public const int delegateImageView = 2131230813;
			
			// aapt resource value: 0x7f08005e
			public const int detailsTextView = 2131230814;
			
			// aapt resource value: 0x7f08005f
			public const int deviceStatusImageView = 2131230815;
			
			// aapt resource value: 0x7f080060
			public const int disclaimerTextView = 2131230816;
			
			// aapt resource value: 0x7f08012b
			public const int drawer_layout = 2131231019;
			
			// aapt resource value: 0x7f080061
			public const int display_name_textview = 2131230817;
			
			// aapt resource value: 0x7f080062
			public const int displayOptionsLayout = 2131230818;
			
			// aapt resource value: 0x7f080063
			public const int displayOptionsRecyclerView = 2131230819;
			
			// aapt resource value: 0x7f080064
			public const int displaySettingTitle = 2131230820;
			
			// aapt resource value: 0x7f080065
			public const int EditTextNotesProviderNote = 2131230821;
			
			// aapt resource value: 0x7f080066
			public const int EditTextPatientNameProviderNote = 2131230822;
			
			// aapt resource value: 0x7f080067
			public const int error_message = 2131230823;
			
			// aapt resource value: 0x7f080068
			public const int error_message_display_view = 2131230824;
			
			// aapt resource value: 0x7f080069
			public const int eventImagesLayout = 2131230825;
			
			// aapt resource value: 0x7f08006a
			public const int eventNotificationOnImage = 2131230826;
			
			// aapt resource value: 0x7f08006b
			public const int events_fragment_no_events_text_view = 2131230827;
			
			// aapt resource value: 0x7f08006c
			public const int events_recycler_view = 2131230828;
			
			// aapt resource value: 0x7f08006d
			public const int eventTextView = 2131230829;
			
			// aapt resource value: 0x7f08006e
			public const int fab_add = 2131230830;
			
			// aapt resource value: 0x7f08006f
			public const int fab_rebuild = 2131230831;
			
			// aapt resource value: 0x7f080070
			public const int filteredBy = 2131230832;
			
			// aapt resource value: 0x7f080071
			public const int filterTable = 2131230833;
			
			// aapt resource value: 0x7f080072
			public const int findMoreBeds = 2131230834;
			
			// aapt resource value: 0x7f08008f
			public const int frozenWaveView = 2131230863;
			
			// aapt resource value: 0x7f080073
			public const int group_dropDown = 2131230835;
			
			// aapt resource value: 0x7f080074
			public const int group_InstitutionName = 2131230836;
			
			// aapt resource value: 0x7f080075
			public const int group_unitName = 2131230837;
			
			// aapt resource value: 0x7f080076
			public const int horizontal_divider = 2131230838;
			
			// aapt resource value: 0x7f080077
			public const int hostname_edit_text = 2131230839;
			
			// aapt resource value: 0x7f080078
			public const int id_list = 2131230840;
			
			// aapt resource value: 0x7f080079
			public const int id_list_expandable_indicator = 2131230841;
			
			// aapt resource value: 0x7f08007a
			public const int imageview = 2131230842;
			
			// aapt resource value: 0x7f08007b
			public const int imageView = 2131230843;
			
			// aapt resource value: 0x7f08007c
			public const int imageViewAlerts = 2131230844;
			
			// aapt resource value: 0x7f08007d
			public const int imgIcon = 2131230845;
			
			// aapt resource value: 0x7f08007e
			public const int info_action_button = 2131230846;
			
			// aapt resource value: 0x7f08007f
			public const int info_label = 2131230847;
			
			// aapt resource value: 0x7f080080
			public const int info_value = 2131230848;
			
			// aapt resource value: 0x7f080081
			public const int infoPlusBtnGroup = 2131230849;
			
			// aapt resource value: 0x7f080082
			public const int institution_name = 2131230850;
			
			// aapt resource value: 0x7f080083
			public const int instruction_text = 2131230851;
			
			// aapt resource value: 0x7f080084
			public const int isfavorite_icon = 2131230852;
			
			// aapt resource value: 0x7f080085
			public const int japanLabelAction = 2131230853;
			
			// aapt resource value: 0x7f080086
			public const int jobRoleTitleTextView = 2131230854;
			
			// aapt resource value: 0x7f080087
			public const int label = 2131230855;
			
			// aapt resource value: 0x7f08012c
			public const int main_content_frame = 2131231020;
			
			// aapt resource value: 0x7f080088
			public const int list_view = 2131230856;
			
			// aapt resource value: 0x7f080089
			public const int liveNumericsView = 2131230857;
			
			// aapt resource value: 0x7f08008a
			public const int loading_indicator = 2131230858;
			
			// aapt resource value: 0x7f08008b
			public const int loading_progress_bar = 2131230859;
			
			// aapt resource value: 0x7f08008c
			public const int loadingIndicator = 2131230860;
			
			// aapt resource value: 0x7f08008d
			public const int locationAssignmentsLayout = 2131230861;
			
			// aapt resource value: 0x7f08008e
			public const int LocationsListItemRoleTextView = 2131230862;
			
			// aapt resource value: 0x7f080090
			public const int LocationsListItemUnitDirectionImageButton = 2131230864;
			
			// aapt resource value: 0x7f080091
			public const int LocationsListItemUnitInfoTextView = 2131230865;
			
			// aapt resource value: 0x7f080092
			public const int LocationsListItemUnitTextView = 2131230866;
			
			// aapt resource value: 0x7f080093
			public const int locationTextView = 2131230867;
			
			// aapt resource value: 0x7f080094
			public const int loginButton = 2131230868;
			
			// aapt resource value: 0x7f080095
			public const int loginMenu_config = 2131230869;
			
			// aapt resource value: 0x7f080096
			public const int loginMenu_eula = 2131230870;
			
			// aapt resource value: 0x7f080097
			public const int loginMenu_ringtone = 2131230871;
			
			// aapt resource value: 0x7f080098
			public const int loginMenu_settings = 2131230872;
			
			// aapt resource value: 0x7f080099
			public const int logOffMenu = 2131230873;
			
			// aapt resource value: 0x7f08009a
			public const int mdm_warning_text = 2131230874;
			
			// aapt resource value: 0x7f08009b
			public const int measurementDataLoadingIndicator = 2131230875;
			
			// aapt resource value: 0x7f08009c
			public const int menu_item_call = 2131230876;
			
			// aapt resource value: 0x7f08009d
			public const int messageContainer = 2131230877;
			
			// aapt resource value: 0x7f08009e
			public const int messageRoleImageButton = 2131230878;
			
			// aapt resource value: 0x7f08009f
			public const int messages_list_conversation = 2131230879;
			
			// aapt resource value: 0x7f0800a0
			public const int messageTextView = 2131230880;
			
			// aapt resource value: 0x7f0800a1
			public const int messageUserImageButton = 2131230881;
			
			// aapt resource value: 0x7f0800a2
			public const int my_assignment_loading_indicator = 2131230882;
			
			// aapt resource value: 0x7f0800a3
			public const int my_beds_list = 2131230883;
			
			// aapt resource value: 0x7f0800a4
			public const int MyStatusFragmentActionButton1 = 2131230884;
			
			// aapt resource value: 0x7f0800a5
			public const int MyStatusFragmentActionButton2 = 2131230885;
			
			// aapt resource value: 0x7f0800a6
			public const int MyStatusFragmentDelegationDetailsView = 2131230886;
			
			// aapt resource value: 0x7f0800a7
			public const int MyStatusFragmentDelegationInfo = 2131230887;
			
			// aapt resource value: 0x7f0800a8
			public const int MyStatusFragmentDisplayName = 2131230888;
			
			// aapt resource value: 0x7f0800a9
			public const int MyStatusFragmentGroup = 2131230889;
			
			// aapt resource value: 0x7f0800aa
			public const int MyStatusFragmentImageViewCall = 2131230890;
			
			// aapt resource value: 0x7f0800ab
			public const int MyStatusFragmentImageViewTextMessage = 2131230891;
			
			// aapt resource value: 0x7f0800ac
			public const int MyStatusFragmentLogoffButton = 2131230892;
			
			// aapt resource value: 0x7f0800ad
			public const int MyStatusFragmentRadioButtonAvailable = 2131230893;
			
			// aapt resource value: 0x7f0800ae
			public const int MyStatusFragmentRadioButtonBusy = 2131230894;
			
			// aapt resource value: 0x7f0800af
			public const int MyStatusFragmentRadioGroup = 2131230895;
			
			// aapt resource value: 0x7f0800b0
			public const int MyStatusFragmentTextViewDelegationHeader = 2131230896;
			
			// aapt resource value: 0x7f0800b1
			public const int MyStatusFragmentTextViewUsername = 2131230897;
			
			// aapt resource value: 0x7f0800b2
			public const int nameTextView = 2131230898;
			
			// aapt resource value: 0x7f08012d
			public const int navigation_view = 2131231021;
			
			// aapt resource value: 0x7f0800b3
			public const int navigate_to_bed_info_button = 2131230899;
			
			// aapt resource value: 0x7f0800b4
			public const int neolook_error_message = 2131230900;
			
			// aapt resource value: 0x7f0800b5
			public const int neolook_launch_button = 2131230901;
			
			// aapt resource value: 0x7f0800b6
			public const int neolook_launch_warning_message = 2131230902;
			
			// aapt resource value: 0x7f0800b7
			public const int new_password_value_input_layout = 2131230903;
			
			// aapt resource value: 0x7f0800b8
			public const int new_password_value_input_view = 2131230904;
			
			// aapt resource value: 0x7f0800b9
			public const int nfcSettings = 2131230905;
			
			// aapt resource value: 0x7f0800ba
			public const int no_chats_text = 2131230906;
			
			// aapt resource value: 0x7f0800bb
			public const int no_locations_text = 2131230907;
			
			// aapt resource value: 0x7f0800bc
			public const int noSearchResultsText = 2131230908;
			
			// aapt resource value: 0x7f0800bd
			public const int NoteTemplateSpinnerTextView = 2131230909;
			
			// aapt resource value: 0x7f0800be
			public const int noteTextView = 2131230910;
			
			// aapt resource value: 0x7f0800bf
			public const int notificationBoxContainer = 2131230911;
			
			// aapt resource value: 0x7f0800c2
			public const int noUsersAssignedTextView = 2131230914;
			
			// aapt resource value: 0x7f0800c3
			public const int numeric_controls_loading_indicator = 2131230915;
			
			// aapt resource value: 0x7f0800c4
			public const int numericControlsListView = 2131230916;
			
			// aapt resource value: 0x7f0800c0
			public const int numericsFragmentContainer = 2131230912;
			
			// aapt resource value: 0x7f0800c5
			public const int original_password_value_input_layout = 2131230917;
			
			// aapt resource value: 0x7f0800c6
			public const int original_password_value_input_view = 2131230918;
			
			// aapt resource value: 0x7f0800c7
			public const int parent_layout = 2131230919;
			
			// aapt resource value: 0x7f0800c8
			public const int password_complexity_requirement_text = 2131230920;
			
			// aapt resource value: 0x7f0800c9
			public const int passwordEditText = 2131230921;
			
			// aapt resource value: 0x7f0800ca
			public const int passwordLayout = 2131230922;
			
			// aapt resource value: 0x7f0800cd
			public const int patient_details_fragment_imageview = 2131230925;
			
			// aapt resource value: 0x7f0800cb
			public const int patient_name = 2131230923;
			
			// aapt resource value: 0x7f0800cc
			public const int patient_primary_id = 2131230924;
			
			// aapt resource value: 0x7f0800cd
			public const int patientDetailsIcon = 2131230925;
			
			// aapt resource value: 0x7f0800ce
			public const int patientIdentifierTextView = 2131230926;
			
			// aapt resource value: 0x7f0800f4
			public const int patientNameTextView = 2131230964;
			
			// aapt resource value: 0x7f0800cf
			public const int patients_list = 2131230927;
			
			// aapt resource value: 0x7f0800d0
			public const int physio_numeric_frame_layout = 2131230928;
			
			// aapt resource value: 0x7f0800d1
			public const int port_edit_text = 2131230929;
			
			// aapt resource value: 0x7f0800d2
			public const int progress_indicator = 2131230930;
			
			// aapt resource value: 0x7f0800d3
			public const int progressbar = 2131230931;
			
			// aapt resource value: 0x7f0800d4
			public const int ProgressDialogExButtonCancel = 2131230932;
			
			// aapt resource value: 0x7f0800d5
			public const int ProgressDialogExMessage = 2131230933;
			
			// aapt resource value: 0x7f0800d6
			public const int ProviderNoteButton = 2131230934;
			
			// aapt resource value: 0x7f0800d7
			public const int providerNoteTitleTextView = 2131230935;
			
			// aapt resource value: 0x7f0800d8
			public const int radioButton = 2131230936;
			
			// aapt resource value: 0x7f0800d9
			public const int remove_button = 2131230937;
			
			// aapt resource value: 0x7f0800da
			public const int remove_numeric = 2131230938;
			
			// aapt resource value: 0x7f0800db
			public const int role_items_collection = 2131230939;
			
			// aapt resource value: 0x7f0800dc
			public const int rolesTextView = 2131230940;
			
			// aapt resource value: 0x7f0800dd
			public const int rv_waves = 2131230941;
			
			// aapt resource value: 0x7f0800de
			public const int save_button = 2131230942;
			
			// aapt resource value: 0x7f0800df
			public const int saveBtn = 2131230943;
			
			// aapt resource value: 0x7f0800e0
			public const int saveWavestripButton = 2131230944;
			
			// aapt resource value: 0x7f0800e1
			public const int saveWavestripErrorTextView = 2131230945;
			
			// aapt resource value: 0x7f0800e2
			public const int saveWavestripPopupTitle = 2131230946;
			
			// aapt resource value: 0x7f0800e3
			public const int scrennSettings = 2131230947;
			
			// aapt resource value: 0x7f0800e4
			public const int ScrollViewProviderNote = 2131230948;
			
			// aapt resource value: 0x7f0800e5
			public const int search_close_btn = 2131230949;
			
			// aapt resource value: 0x7f0800e6
			public const int sector_list = 2131230950;
			
			// aapt resource value: 0x7f0800e7
			public const int send_button = 2131230951;
			
			// aapt resource value: 0x7f0800e8
			public const int sender = 2131230952;
			
			// aapt resource value: 0x7f0800e9
			public const int severity_image = 2131230953;
			
			// aapt resource value: 0x7f0800ea
			public const int silence_image_view = 2131230954;
			
			// aapt resource value: 0x7f0800eb
			public const int single_numeric_view = 2131230955;
			
			// aapt resource value: 0x7f0800ec
			public const int singlePatientTabs = 2131230956;
			
			// aapt resource value: 0x7f0800ed
			public const int singleWaveView = 2131230957;
			
			// aapt resource value: 0x7f0800ee
			public const int sortDirectionImageView = 2131230958;
			
			// aapt resource value: 0x7f0800ef
			public const int sortingBy = 2131230959;
			
			// aapt resource value: 0x7f0800f2
			public const int sortLabel = 2131230962;
			
			// aapt resource value: 0x7f0800f5
			public const int sortTable = 2131230965;
			
			// aapt resource value: 0x7f0800f6
			public const int SpinnerLocationProviderNote = 2131230966;
			
			// aapt resource value: 0x7f0800f7
			public const int status_image = 2131230967;
			
			// aapt resource value: 0x7f0800f3
			public const int statusCommunicatingTextView = 2131230963;
			
			// aapt resource value: 0x7f0800f8
			public const int statusImageView = 2131230968;
			
			// aapt resource value: 0x7f0800f9
			public const int stuffAssignment = 2131230969;
			
			// aapt resource value: 0x7f0800fa
			public const int tab_layout = 2131230970;
			
			// aapt resource value: 0x7f0800fb
			public const int text = 2131230971;
			
			// aapt resource value: 0x7f0800fc
			public const int text_all_button = 2131230972;
			
			// aapt resource value: 0x7f0800fd
			public const int TextViewLabelLocationProviderNote = 2131230973;
			
			// aapt resource value: 0x7f0800fe
			public const int TextViewLabelNotesProviderNote = 2131230974;
			
			// aapt resource value: 0x7f0800ff
			public const int TextViewLabelPatientNameProviderNote = 2131230975;
			
			// aapt resource value: 0x7f080100
			public const int TextViewLabelToProviderNote = 2131230976;
			
			// aapt resource value: 0x7f080101
			public const int TextViewToContactsProviderNote = 2131230977;
			
			// aapt resource value: 0x7f080102
			public const int timestamp = 2131230978;
			
			// aapt resource value: 0x7f080103
			public const int timestampTextView = 2131230979;
			
			// aapt resource value: 0x7f080104
			public const int titleTextView = 2131230980;
			
			// aapt resource value: 0x7f080105
			public const int toggle_show_beds_button = 2131230981;
			
			// aapt resource value: 0x7f080106
			public const int toggle_show_beds_icon = 2131230982;
			
			// aapt resource value: 0x7f080107
			public const int toolbar = 2131230983;
			
			// aapt resource value: 0x7f080108
			public const int tv_label = 2131230984;
			
			// aapt resource value: 0x7f080109
			public const int txtAgreement = 2131230985;
			
			// aapt resource value: 0x7f08010a
			public const int txtDateTime = 2131230986;
			
			// aapt resource value: 0x7f08010b
			public const int txtEmptyList = 2131230987;
			
			// aapt resource value: 0x7f08010c
			public const int txtEventLocationText = 2131230988;
			
			// aapt resource value: 0x7f08010d
			public const int txtListRowDay = 2131230989;
			
			// aapt resource value: 0x7f08010e
			public const int txtListRowMainText = 2131230990;
			
			// aapt resource value: 0x7f08010f
			public const int txtPatientName = 2131230991;
			
			// aapt resource value: 0x7f080110
			public const int txtPrivacyPolicyLink = 2131230992;
			
			// aapt resource value: 0x7f080111
			public const int typeLabel = 2131230993;
			
			// aapt resource value: 0x7f080112
			public const int unit_info_button = 2131230994;
			
			// aapt resource value: 0x7f080113
			public const int unit_name = 2131230995;
			
			// aapt resource value: 0x7f080114
			public const int UnitInfo_Fragment_RecyclerView = 2131230996;
			
			// aapt resource value: 0x7f080115
			public const int UnitInfo_ListHeader_TextAllButton = 2131230997;
			
			// aapt resource value: 0x7f080116
			public const int UnitInfo_NoUnitFoundTextView = 2131230998;
			
			// aapt resource value: 0x7f080117
			public const int UnitInfo_ProgressBar = 2131230999;
			
			// aapt resource value: 0x7f080118
			public const int userFullNameTextView = 2131231000;
			
			// aapt resource value: 0x7f080119
			public const int UserListItemDisplayName = 2131231001;
			
			// aapt resource value: 0x7f08011a
			public const int UserListItemStatus = 2131231002;
			
			// aapt resource value: 0x7f08011b
			public const int usernameEditText = 2131231003;
			
			// aapt resource value: 0x7f08011c
			public const int userTypeTextView = 2131231004;
			
			// aapt resource value: 0x7f08011d
			public const int version_text = 2131231005;
			
			// aapt resource value: 0x7f08011e
			public const int versionTextView = 2131231006;
			
			// aapt resource value: 0x7f08011f
			public const int videoImageView = 2131231007;
			
			// aapt resource value: 0x7f080120
			public const int videoUserImageButton = 2131231008;
			
			// aapt resource value: 0x7f080121
			public const int view_pager = 2131231009;
			
			// aapt resource value: 0x7f080122
			public const int viewPager = 2131231010;
			
			// aapt resource value: 0x7f080123
			public const int wait_response = 2131231011;
			
			// aapt resource value: 0x7f080124
			public const int warning_message = 2131231012;
			
			// aapt resource value: 0x7f080125
			public const int wave_layout = 2131231013;
			
			// aapt resource value: 0x7f0800c1
			public const int wavesFragmentContainer = 2131230913;
			
			// aapt resource value: 0x7f080126
			public const int wavestripTitleInput = 2131231014;
			
			// aapt resource value: 0x7f080127
			public const int wavestripTitleInputLayout = 2131231015;
			
			// aapt resource value: 0x7f080128
			public const int webView = 2131231016;
			
			// aapt resource value: 0x7f080129
			public const int wifiIcon = 2131231017;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			// aapt resource value: 0x7f090001
			public const int abc_config_activityDefaultDur = 2131296257;
			
			// aapt resource value: 0x7f090002
			public const int abc_config_activityShortDur = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int app_bar_elevation_anim_duration = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int bottom_sheet_slide_duration = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int cancel_button_image_alpha = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int config_tooltipAnimTime = 2131296262;
			
			// aapt resource value: 0x7f090000
			public const int DefaultFragmentAnimationDuration = 2131296256;
			
			// aapt resource value: 0x7f090007
			public const int design_snackbar_text_max_lines = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int design_tab_indicator_anim_duration_ms = 2131296264;
			
			// aapt resource value: 0x7f090009
			public const int hide_password_duration = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public const int mtrl_badge_max_character_count = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public const int mtrl_btn_anim_delay_ms = 2131296267;
			
			// aapt resource value: 0x7f09000c
			public const int mtrl_btn_anim_duration_ms = 2131296268;
			
			// aapt resource value: 0x7f09000d
			public const int mtrl_calendar_header_orientation = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public const int mtrl_calendar_selection_text_lines = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public const int mtrl_calendar_year_selector_span = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int mtrl_card_anim_delay_ms = 2131296272;
			
			// aapt resource value: 0x7f090011
			public const int mtrl_card_anim_duration_ms = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int mtrl_chip_anim_duration = 2131296274;
			
			// aapt resource value: 0x7f090013
			public const int mtrl_tab_indicator_anim_duration_ms = 2131296275;
			
			// aapt resource value: 0x7f090014
			public const int show_password_duration = 2131296276;
			
			// aapt resource value: 0x7f090015
			public const int status_bar_notification_info_maxnum = 2131296277;
			
			// aapt resource value: 0x7f090000
			public const int long_anim_time = 2131296256;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public class Interpolator {
			
			// aapt resource value: 0x7f0a0000
			public const int btn_checkbox_checked_mtrl_animation_interpolator_0 = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int btn_checkbox_checked_mtrl_animation_interpolator_1 = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int btn_checkbox_unchecked_mtrl_animation_interpolator_0 = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int btn_checkbox_unchecked_mtrl_animation_interpolator_1 = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int btn_radio_to_off_mtrl_animation_interpolator_0 = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int btn_radio_to_on_mtrl_animation_interpolator_0 = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int fast_out_slow_in = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int mtrl_fast_out_linear_in = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int mtrl_fast_out_slow_in = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int mtrl_linear = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int mtrl_linear_out_slow_in = 2131361802;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7f0b0000
			public const int abc_action_bar_title_item = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int abc_action_bar_up_container = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int abc_action_menu_item_layout = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int abc_action_menu_layout = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int abc_action_mode_bar = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int abc_action_mode_close_item_material = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int abc_activity_chooser_view = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int abc_activity_chooser_view_list_item = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int abc_alert_dialog_button_bar_material = 2131427336;
			
			// aapt resource value: 0x7f0b0009
			public const int abc_alert_dialog_material = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int abc_alert_dialog_title_material = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public const int abc_cascading_menu_item_layout = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public const int abc_dialog_title_material = 2131427340;
			
			// aapt resource value: 0x7f0b000d
			public const int abc_expanded_menu_layout = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public const int abc_list_menu_item_checkbox = 2131427342;
			
			// aapt resource value: 0x7f0b000f
			public const int abc_list_menu_item_icon = 2131427343;
			
			// aapt resource value: 0x7f0b0010
			public const int abc_list_menu_item_layout = 2131427344;
			
			// aapt resource value: 0x7f0b0011
			public const int abc_list_menu_item_radio = 2131427345;
			
			// aapt resource value: 0x7f0b0012
			public const int abc_popup_menu_header_item_layout = 2131427346;
			
			// aapt resource value: 0x7f0b0013
			public const int abc_popup_menu_item_layout = 2131427347;
			
			// aapt resource value: 0x7f0b0014
			public const int abc_screen_content_include = 2131427348;
			
			// aapt resource value: 0x7f0b0015
			public const int abc_screen_simple = 2131427349;
			
			// aapt resource value: 0x7f0b0016
			public const int abc_screen_simple_overlay_action_mode = 2131427350;
			
			// aapt resource value: 0x7f0b0017
			public const int abc_screen_toolbar = 2131427351;
			
			// aapt resource value: 0x7f0b0018
			public const int abc_search_dropdown_item_icons_2line = 2131427352;
			
			// aapt resource value: 0x7f0b0019
			public const int abc_search_view = 2131427353;
			
			// aapt resource value: 0x7f0b001a
			public const int abc_select_dialog_material = 2131427354;
			
			// aapt resource value: 0x7f0b001b
			public const int abc_tooltip = 2131427355;
			
			// aapt resource value: 0x7f0b001c
			public const int ActivityCareTouchMain = 2131427356;
			
			// aapt resource value: 0x7f0b001d
			public const int ActivityConfiguration = 2131427357;
			
			// aapt resource value: 0x7f0b001e
			public const int ActivityEula = 2131427358;
			
			// aapt resource value: 0x7f0b001f
			public const int browser_actions_context_menu_page = 2131427359;
			
			// aapt resource value: 0x7f0b0020
			public const int browser_actions_context_menu_row = 2131427360;
			
			// aapt resource value: 0x7f0b0021
			public const int custom_dialog = 2131427361;
			
			// aapt resource value: 0x7f0b0022
			public const int design_bottom_navigation_item = 2131427362;
			
			// aapt resource value: 0x7f0b0023
			public const int design_bottom_sheet_dialog = 2131427363;
			
			// aapt resource value: 0x7f0b0024
			public const int design_layout_snackbar = 2131427364;
			
			// aapt resource value: 0x7f0b0025
			public const int design_layout_snackbar_include = 2131427365;
			
			// aapt resource value: 0x7f0b0026
			public const int design_layout_tab_icon = 2131427366;
			
			// aapt resource value: 0x7f0b0027
			public const int design_layout_tab_text = 2131427367;
			
			// aapt resource value: 0x7f0b0028
			public const int design_menu_item_action_area = 2131427368;
			
			// aapt resource value: 0x7f0b0029
			public const int design_navigation_item = 2131427369;
			
			// aapt resource value: 0x7f0b002a
			public const int design_navigation_item_header = 2131427370;
			
			// aapt resource value: 0x7f0b002b
			public const int design_navigation_item_separator = 2131427371;
			
			// aapt resource value: 0x7f0b002c
			public const int design_navigation_item_subheader = 2131427372;
			
			// aapt resource value: 0x7f0b002d
			public const int design_navigation_menu = 2131427373;
			
			// aapt resource value: 0x7f0b002e
			public const int design_navigation_menu_item = 2131427374;
			
			// aapt resource value: 0x7f0b002f
			public const int design_text_input_end_icon = 2131427375;
			
			// aapt resource value: 0x7f0b0030
			public const int design_text_input_start_icon = 2131427376;
			
			// aapt resource value: 0x7f0b0031
			public const int DialogFragmentAlerts = 2131427377;
			
			// aapt resource value: 0x7f0b0032
			public const int expand_button = 2131427378;
			
			// aapt resource value: 0x7f0b0033
			public const int FragmentAllBeds = 2131427379;
			
			// aapt resource value: 0x7f0b0034
			public const int FragmentAssignmentsDisplayOptionsPopup = 2131427380;
			
			// aapt resource value: 0x7f0b0035
			public const int FragmentBedInfo = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public const int FragmentCensus = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public const int FragmentChangePassword = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public const int FragmentChats = 2131427384;
			
			// aapt resource value: 0x7f0b0039
			public const int FragmentContacts = 2131427385;
			
			// aapt resource value: 0x7f0b003a
			public const int FragmentConversation = 2131427386;
			
			// aapt resource value: 0x7f0b003b
			public const int FragmentEventDetails = 2131427387;
			
			// aapt resource value: 0x7f0b003c
			public const int FragmentEventFilterPopup = 2131427388;
			
			// aapt resource value: 0x7f0b003d
			public const int FragmentEvents = 2131427389;
			
			// aapt resource value: 0x7f0b003e
			public const int FragmentJapanLabel = 2131427390;
			
			// aapt resource value: 0x7f0b003f
			public const int FragmentLiveData = 2131427391;
			
			// aapt resource value: 0x7f0b0040
			public const int FragmentMessage = 2131427392;
			
			// aapt resource value: 0x7f0b0041
			public const int FragmentMultiPhysioWaves = 2131427393;
			
			// aapt resource value: 0x7f0b0042
			public const int FragmentMyAssignments = 2131427394;
			
			// aapt resource value: 0x7f0b0043
			public const int FragmentMyBeds = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public const int FragmentMyStatus = 2131427396;
			
			// aapt resource value: 0x7f0b0045
			public const int FragmentNeolookLaunch = 2131427397;
			
			// aapt resource value: 0x7f0b0046
			public const int FragmentProviderNote = 2131427398;
			
			// aapt resource value: 0x7f0b0047
			public const int FragmentSinglePatientView = 2131427399;
			
			// aapt resource value: 0x7f0b0048
			public const int FragmentStaffAssignments = 2131427400;
			
			// aapt resource value: 0x7f0b0049
			public const int FragmentUnitInfo = 2131427401;
			
			// aapt resource value: 0x7f0b004a
			public const int FragmentUserLogin = 2131427402;
			
			// aapt resource value: 0x7f0b004b
			public const int image_frame = 2131427403;
			
			// aapt resource value: 0x7f0b004c
			public const int layout_main_navigation_drawer_header = 2131427404;
			
			// aapt resource value: 0x7f0b004d
			public const int LayoutAlarmBanner = 2131427405;
			
			// aapt resource value: 0x7f0b004e
			public const int LayoutAllBedsItem = 2131427406;
			
			// aapt resource value: 0x7f0b004f
			public const int LayoutBedInfoAssignmentsHeader = 2131427407;
			
			// aapt resource value: 0x7f0b0050
			public const int LayoutBedInfoMainHeader = 2131427408;
			
			// aapt resource value: 0x7f0b0051
			public const int LayoutBedSector = 2131427409;
			
			// aapt resource value: 0x7f0b0052
			public const int LayoutChatMessageRow = 2131427410;
			
			// aapt resource value: 0x7f0b0053
			public const int LayoutChatsConversationRow = 2131427411;
			
			// aapt resource value: 0x7f0b0054
			public const int LayoutContactsUserRow = 2131427412;
			
			// aapt resource value: 0x7f0b0055
			public const int LayoutConversationScreenHeader = 2131427413;
			
			// aapt resource value: 0x7f0b0056
			public const int LayoutCustomTab = 2131427414;
			
			// aapt resource value: 0x7f0b0057
			public const int LayoutDefaultProgressBar = 2131427415;
			
			// aapt resource value: 0x7f0b0058
			public const int LayoutHeaderDivider = 2131427416;
			
			// aapt resource value: 0x7f0b0059
			public const int LayoutMultiPhysioNumerics = 2131427417;
			
			// aapt resource value: 0x7f0b005a
			public const int LayoutMultiPhysioNumericsSimple = 2131427418;
			
			// aapt resource value: 0x7f0b005b
			public const int LayoutNumericControlItem = 2131427419;
			
			// aapt resource value: 0x7f0b005c
			public const int LayoutNumericControlsPopup = 2131427420;
			
			// aapt resource value: 0x7f0b005d
			public const int LayoutPatientInfoListViewRow = 2131427421;
			
			// aapt resource value: 0x7f0b005e
			public const int LayoutProgressDialogEx = 2131427422;
			
			// aapt resource value: 0x7f0b005f
			public const int LayoutProviderNoteContent = 2131427423;
			
			// aapt resource value: 0x7f0b0060
			public const int LayoutProviderNoteLocationSpinnerItems = 2131427424;
			
			// aapt resource value: 0x7f0b0061
			public const int LayoutProviderNoteLocationSpinnerStyle = 2131427425;
			
			// aapt resource value: 0x7f0b0062
			public const int LayoutRoleCaregiverAssignments = 2131427426;
			
			// aapt resource value: 0x7f0b0063
			public const int LayoutRoleItem = 2131427427;
			
			// aapt resource value: 0x7f0b0064
			public const int LayoutSaveWavestripPopup = 2131427428;
			
			// aapt resource value: 0x7f0b0065
			public const int LayoutSinglePatientViewTab = 2131427429;
			
			// aapt resource value: 0x7f0b0066
			public const int LayoutSinglePhysioNumericItem = 2131427430;
			
			// aapt resource value: 0x7f0b0067
			public const int LayoutSinglePhysioNumericItemSimple = 2131427431;
			
			// aapt resource value: 0x7f0b0068
			public const int LayoutSinglePhysioWaveItem = 2131427432;
			
			// aapt resource value: 0x7f0b0069
			public const int LayoutSortOptionRow = 2131427433;
			
			// aapt resource value: 0x7f0b006a
			public const int LayoutStaffAssignmentDelegationWarning = 2131427434;
			
			// aapt resource value: 0x7f0b006b
			public const int LayoutTreeNodeZone = 2131427435;
			
			// aapt resource value: 0x7f0b006c
			public const int LayoutUnitRow = 2131427436;
			
			// aapt resource value: 0x7f0b006d
			public const int LayoutUserDetailsRow = 2131427437;
			
			// aapt resource value: 0x7f0b006e
			public const int ListItemAssignmentsColumnOption = 2131427438;
			
			// aapt resource value: 0x7f0b006f
			public const int ListItemAssignmentsDisplayOption = 2131427439;
			
			// aapt resource value: 0x7f0b0070
			public const int ListItemEventFilterOption = 2131427440;
			
			// aapt resource value: 0x7f0b0071
			public const int ListItemEventInfo = 2131427441;
			
			// aapt resource value: 0x7f0b0072
			public const int ListItemEventSortOption = 2131427442;
			
			// aapt resource value: 0x7f0b0073
			public const int ListItemMissingDataEvent = 2131427443;
			
			// aapt resource value: 0x7f0b0074
			public const int ListItemStaffAssignmentBed = 2131427444;
			
			// aapt resource value: 0x7f0b0075
			public const int ListItemStaffAssignmentRole = 2131427445;
			
			// aapt resource value: 0x7f0b0076
			public const int ListItemStaffAssignmentUnit = 2131427446;
			
			// aapt resource value: 0x7f0b0077
			public const int mtrl_alert_dialog = 2131427447;
			
			// aapt resource value: 0x7f0b0078
			public const int mtrl_alert_dialog_actions = 2131427448;
			
			// aapt resource value: 0x7f0b0079
			public const int mtrl_alert_dialog_title = 2131427449;
			
			// aapt resource value: 0x7f0b007a
			public const int mtrl_alert_select_dialog_item = 2131427450;
			
			// aapt resource value: 0x7f0b007b
			public const int mtrl_alert_select_dialog_multichoice = 2131427451;
			
			// aapt resource value: 0x7f0b007c
			public const int mtrl_alert_select_dialog_singlechoice = 2131427452;
			
			// aapt resource value: 0x7f0b007d
			public const int mtrl_calendar_day = 2131427453;
			
			// aapt resource value: 0x7f0b007e
			public const int mtrl_calendar_day_of_week = 2131427454;
			
			// aapt resource value: 0x7f0b007f
			public const int mtrl_calendar_days_of_week = 2131427455;
			
			// aapt resource value: 0x7f0b0080
			public const int mtrl_calendar_horizontal = 2131427456;
			
			// aapt resource value: 0x7f0b0081
			public const int mtrl_calendar_month = 2131427457;
			
			// aapt resource value: 0x7f0b0082
			public const int mtrl_calendar_month_labeled = 2131427458;
			
			// aapt resource value: 0x7f0b0083
			public const int mtrl_calendar_month_navigation = 2131427459;
			
			// aapt resource value: 0x7f0b0084
			public const int mtrl_calendar_months = 2131427460;
			
			// aapt resource value: 0x7f0b0085
			public const int mtrl_calendar_vertical = 2131427461;
			
			// aapt resource value: 0x7f0b0086
			public const int mtrl_calendar_year = 2131427462;
			
			// aapt resource value: 0x7f0b0087
			public const int mtrl_layout_snackbar = 2131427463;
			
			// aapt resource value: 0x7f0b0088
			public const int mtrl_layout_snackbar_include = 2131427464;
			
			// aapt resource value: 0x7f0b0089
			public const int mtrl_picker_actions = 2131427465;
			
			// aapt resource value: 0x7f0b008a
			public const int mtrl_picker_dialog = 2131427466;
			
			// aapt resource value: 0x7f0b008b
			public const int mtrl_picker_fullscreen = 2131427467;
			
			// aapt resource value: 0x7f0b008c
			public const int mtrl_picker_header_dialog = 2131427468;
			
			// aapt resource value: 0x7f0b008d
			public const int mtrl_picker_header_fullscreen = 2131427469;
			
			// aapt resource value: 0x7f0b008e
			public const int mtrl_picker_header_selection_text = 2131427470;
			
			// aapt resource value: 0x7f0b008f
			public const int mtrl_picker_header_title_text = 2131427471;
			
			// aapt resource value: 0x7f0b0090
			public const int mtrl_picker_header_toggle = 2131427472;
			
			// aapt resource value: 0x7f0b0091
			public const int mtrl_picker_text_input_date = 2131427473;
			
			// aapt resource value: 0x7f0b0092
			public const int mtrl_picker_text_input_date_range = 2131427474;
			
			// aapt resource value: 0x7f0b0093
			public const int notification_action = 2131427475;
			
			// aapt resource value: 0x7f0b0094
			public const int notification_action_tombstone = 2131427476;
			
			// aapt resource value: 0x7f0b0095
			public const int notification_media_action = 2131427477;
			
			// aapt resource value: 0x7f0b0096
			public const int notification_media_cancel_action = 2131427478;
			
			// aapt resource value: 0x7f0b0097
			public const int notification_template_big_media = 2131427479;
			
			// aapt resource value: 0x7f0b0098
			public const int notification_template_big_media_custom = 2131427480;
			
			// aapt resource value: 0x7f0b0099
			public const int notification_template_big_media_narrow = 2131427481;
			
			// aapt resource value: 0x7f0b009a
			public const int notification_template_big_media_narrow_custom = 2131427482;
			
			// aapt resource value: 0x7f0b009b
			public const int notification_template_custom_big = 2131427483;
			
			// aapt resource value: 0x7f0b009c
			public const int notification_template_icon_group = 2131427484;
			
			// aapt resource value: 0x7f0b009d
			public const int notification_template_lines_media = 2131427485;
			
			// aapt resource value: 0x7f0b009e
			public const int notification_template_media = 2131427486;
			
			// aapt resource value: 0x7f0b009f
			public const int notification_template_media_custom = 2131427487;
			
			// aapt resource value: 0x7f0b00a0
			public const int notification_template_part_chronometer = 2131427488;
			
			// aapt resource value: 0x7f0b00a1
			public const int notification_template_part_time = 2131427489;
			
			// aapt resource value: 0x7f0b00a2
			public const int preference = 2131427490;
			
			// aapt resource value: 0x7f0b00a3
			public const int preference_category = 2131427491;
			
			// aapt resource value: 0x7f0b00a4
			public const int preference_category_material = 2131427492;
			
			// aapt resource value: 0x7f0b00a5
			public const int preference_dialog_edittext = 2131427493;
			
			// aapt resource value: 0x7f0b00a6
			public const int preference_dropdown = 2131427494;
			
			// aapt resource value: 0x7f0b00a7
			public const int preference_dropdown_material = 2131427495;
			
			// aapt resource value: 0x7f0b00a8
			public const int preference_information = 2131427496;
			
			// aapt resource value: 0x7f0b00a9
			public const int preference_information_material = 2131427497;
			
			// aapt resource value: 0x7f0b00aa
			public const int preference_list_fragment = 2131427498;
			
			// aapt resource value: 0x7f0b00ab
			public const int preference_material = 2131427499;
			
			// aapt resource value: 0x7f0b00ac
			public const int preference_recyclerview = 2131427500;
			
			// aapt resource value: 0x7f0b00ad
			public const int preference_widget_checkbox = 2131427501;
			
			// aapt resource value: 0x7f0b00ae
			public const int preference_widget_seekbar = 2131427502;
			
			// aapt resource value: 0x7f0b00af
			public const int preference_widget_seekbar_material = 2131427503;
			
			// aapt resource value: 0x7f0b00b0
			public const int preference_widget_switch = 2131427504;
			
			// aapt resource value: 0x7f0b00b1
			public const int preference_widget_switch_compat = 2131427505;
			
			// aapt resource value: 0x7f0b00b2
			public const int select_dialog_item_material = 2131427506;
			
			// aapt resource value: 0x7f0b00b3
			public const int select_dialog_multichoice_material = 2131427507;
			
			// aapt resource value: 0x7f0b00b4
			public const int select_dialog_singlechoice_material = 2131427508;
			
			// aapt resource value: 0x7f0b00b5
			public const int support_simple_spinner_dropdown_item = 2131427509;
			
			// aapt resource value: 0x7f0b00b6
			public const int test_action_chip = 2131427510;
			
			// aapt resource value: 0x7f0b00b7
			public const int test_design_checkbox = 2131427511;
			
			// aapt resource value: 0x7f0b00b8
			public const int test_reflow_chipgroup = 2131427512;
			
			// aapt resource value: 0x7f0b00b9
			public const int test_toolbar = 2131427513;
			
			// aapt resource value: 0x7f0b00ba
			public const int test_toolbar_custom_background = 2131427514;
			
			// aapt resource value: 0x7f0b00bb
			public const int test_toolbar_elevation = 2131427515;
			
			// aapt resource value: 0x7f0b00bc
			public const int test_toolbar_surface = 2131427516;
			
			// aapt resource value: 0x7f0b00bd
			public const int text_view_with_line_height_from_appearance = 2131427517;
			
			// aapt resource value: 0x7f0b00be
			public const int text_view_with_line_height_from_layout = 2131427518;
			
			// aapt resource value: 0x7f0b00bf
			public const int text_view_with_line_height_from_style = 2131427519;
			
			// aapt resource value: 0x7f0b00c0
			public const int text_view_with_theme_line_height = 2131427520;
			
			// aapt resource value: 0x7f0b00c1
			public const int text_view_without_line_height = 2131427521;
			
			// aapt resource value: 0x7f0b00c2
			public const int adapter_view_layout_event_user_list_item = 2131427522;
			
			// aapt resource value: 0x7f0b005d
			public const int adapter_view_layout_patient_info_list_item = 2131427421;
			
			// aapt resource value: 0x7f0b004e
			public const int all_beds_child = 2131427406;
			
			// aapt resource value: 0x7f0b00c3
			public const int all_beds_expandable_list_header = 2131427523;
			
			// aapt resource value: 0x7f0b00c4
			public const int assigned_user_row = 2131427524;
			
			// aapt resource value: 0x7f0b006e
			public const int assignment_list_column_row = 2131427438;
			
			// aapt resource value: 0x7f0b006f
			public const int assignment_list_sort_row = 2131427439;
			
			// aapt resource value: 0x7f0b00c5
			public const int assignments_row = 2131427525;
			
			// aapt resource value: 0x7f0b00c6
			public const int AssignmentsListHeader = 2131427526;
			
			// aapt resource value: 0x7f0b0050
			public const int bedinfo_header_view = 2131427408;
			
			// aapt resource value: 0x7f0b0035
			public const int bedinfo_view = 2131427381;
			
			// aapt resource value: 0x7f0b00c7
			public const int CensusChildLayout = 2131427527;
			
			// aapt resource value: 0x7f0b00c8
			public const int CensusGroupLayout = 2131427528;
			
			// aapt resource value: 0x7f0b0052
			public const int chat_message_container_view = 2131427410;
			
			// aapt resource value: 0x7f0b0054
			public const int contact_item = 2131427412;
			
			// aapt resource value: 0x7f0b0039
			public const int ContactsFragment = 2131427385;
			
			// aapt resource value: 0x7f0b0033
			public const int content_all_beds = 2131427379;
			
			// aapt resource value: 0x7f0b0057
			public const int content_loader = 2131427415;
			
			// aapt resource value: 0x7f0b00c9
			public const int dialog_progress = 2131427529;
			
			// aapt resource value: 0x7f0b001e
			public const int EulaActivity = 2131427358;
			
			// aapt resource value: 0x7f0b0070
			public const int event_filter_list_item_layout = 2131427440;
			
			// aapt resource value: 0x7f0b003c
			public const int event_filter_popup = 2131427388;
			
			// aapt resource value: 0x7f0b00ca
			public const int event_information_view = 2131427530;
			
			// aapt resource value: 0x7f0b0072
			public const int event_list_sort_row = 2131427442;
			
			// aapt resource value: 0x7f0b003d
			public const int events_list_screen_layout = 2131427389;
			
			// aapt resource value: 0x7f0b0031
			public const int fragment_alerts_dialog = 2131427377;
			
			// aapt resource value: 0x7f0b0036
			public const int Fragment_Census = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public const int fragment_change_password = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public const int fragment_chats = 2131427384;
			
			// aapt resource value: 0x7f0b003a
			public const int fragment_conversation = 2131427386;
			
			// aapt resource value: 0x7f0b003e
			public const int fragment_japanlabel = 2131427390;
			
			// aapt resource value: 0x7f0b0040
			public const int Fragment_Message = 2131427392;
			
			// aapt resource value: 0x7f0b0045
			public const int fragment_neolook_launch = 2131427397;
			
			// aapt resource value: 0x7f0b0055
			public const int header_conversation_view = 2131427413;
			
			// aapt resource value: 0x7f0b0053
			public const int ListLayoutConversation = 2131427411;
			
			// aapt resource value: 0x7f0b0071
			public const int ListRowEvent = 2131427441;
			
			// aapt resource value: 0x7f0b0073
			public const int ListRowSectionHeader = 2131427443;
			
			// aapt resource value: 0x7f0b00cb
			public const int listview_specific_alert_item = 2131427531;
			
			// aapt resource value: 0x7f0b0051
			public const int location_assignment = 2131427409;
			
			// aapt resource value: 0x7f0b004a
			public const int login_layout = 2131427402;
			
			// aapt resource value: 0x7f0b0042
			public const int my_assignment_fragment = 2131427394;
			
			// aapt resource value: 0x7f0b0034
			public const int my_assignments_display_settings = 2131427380;
			
			// aapt resource value: 0x7f0b00cc
			public const int my_assignments_list_item_unit = 2131427532;
			
			// aapt resource value: 0x7f0b0043
			public const int my_beds_fragment = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public const int MyStatusFragment = 2131427396;
			
			// aapt resource value: 0x7f0b0061
			public const int notetemplate_spinner_location = 2131427425;
			
			// aapt resource value: 0x7f0b0060
			public const int notetemplate_spinner_location_dropdown = 2131427424;
			
			// aapt resource value: 0x7f0b005b
			public const int NumericControlsListItem = 2131427419;
			
			// aapt resource value: 0x7f0b0065
			public const int patient_detail_tab_header_item = 2131427429;
			
			// aapt resource value: 0x7f0b005f
			public const int provider_note_view = 2131427423;
			
			// aapt resource value: 0x7f0b0046
			public const int ProviderNoteFragment = 2131427398;
			
			// aapt resource value: 0x7f0b0064
			public const int SaveWavestripPopupContent = 2131427428;
			
			// aapt resource value: 0x7f0b0047
			public const int single_patient_view = 2131427399;
			
			// aapt resource value: 0x7f0b0068
			public const int single_wave = 2131427432;
			
			// aapt resource value: 0x7f0b0048
			public const int staff_assignments_fragment_reactive = 2131427400;
			
			// aapt resource value: 0x7f0b0074
			public const int StaffAssignmentBedItem = 2131427444;
			
			// aapt resource value: 0x7f0b0076
			public const int StaffAssignmentUnitItem = 2131427446;
			
			// aapt resource value: 0x7f0b006a
			public const int StaffDelegationWarning = 2131427434;
			
			// aapt resource value: 0x7f0b0049
			public const int UnitInfo_Fragment = 2131427401;
			
			// aapt resource value: 0x7f0b001d
			public const int view_configuration = 2131427357;
			
			// aapt resource value: 0x7f0b003b
			public const int view_event_details_popup = 2131427387;
			
			// aapt resource value: 0x7f0b005c
			public const int view_physio_numeric_controls_layout = 2131427420;
			
			// aapt resource value: 0x7f0b0066
			public const int view_physio_numeric_layout = 2131427430;
			
			// aapt resource value: 0x7f0b0067
			public const int view_physio_numeric_simple_layout = 2131427431;
			
			// aapt resource value: 0x7f0b0041
			public const int WavesFragment = 2131427393;
			
			// aapt resource value: 0x7f0b006b
			public const int zone_item = 2131427435;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Menu {
			
			// aapt resource value: 0x7f0c0000
			public const int MenuAllBedsFragment = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int MenuCensusFragment = 2131492865;
			
			// aapt resource value: 0x7f0c0002
			public const int MenuContactsFragment = 2131492866;
			
			// aapt resource value: 0x7f0c0003
			public const int MenuConversationFragment = 2131492867;
			
			// aapt resource value: 0x7f0c000d
			public const int MenuEventsActionMode = 2131492877;
			
			// aapt resource value: 0x7f0c0004
			public const int MenuEventsFragment = 2131492868;
			
			// aapt resource value: 0x7f0c0005
			public const int MenuEventsSortingOptions = 2131492869;
			
			// aapt resource value: 0x7f0c0006
			public const int MenuIdentificationActivity = 2131492870;
			
			// aapt resource value: 0x7f0c0007
			public const int MenuLiveDataFragment = 2131492871;
			
			// aapt resource value: 0x7f0c0008
			public const int MenuMyAssignmentsFragment = 2131492872;
			
			// aapt resource value: 0x7f0c0009
			public const int MenuMyBedsFragment = 2131492873;
			
			// aapt resource value: 0x7f0c000a
			public const int MenuNfcConfigureFragment = 2131492874;
			
			// aapt resource value: 0x7f0c000b
			public const int MenuPatientMonitoringMain = 2131492875;
			
			// aapt resource value: 0x7f0c000c
			public const int MenuStaffAssignmentsFragment = 2131492876;
			
			// aapt resource value: 0x7f0c0000
			public const int all_beds_view_menu = 2131492864;
			
			// aapt resource value: 0x7f0c0004
			public const int events_options_menu = 2131492868;
			
			// aapt resource value: 0x7f0c0006
			public const int login_menu = 2131492870;
			
			// aapt resource value: 0x7f0c0003
			public const int menu_view_event = 2131492867;
			
			// aapt resource value: 0x7f0c0008
			public const int my_assignment_menu = 2131492872;
			
			// aapt resource value: 0x7f0c0009
			public const int my_beds_menu = 2131492873;
			
			// aapt resource value: 0x7f0c000a
			public const int NfcConfigureMenu = 2131492874;
			
			// aapt resource value: 0x7f0c0001
			public const int overflow_menu = 2131492865;
			
			// aapt resource value: 0x7f0c000c
			public const int toolbar_menu = 2131492876;
			
			// aapt resource value: 0x7f0c000b
			public const int UserMenu = 2131492875;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public class Mipmap {
			
			// aapt resource value: 0x7f0d0000
			public const int AppIcon = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int AppIconBackground = 2131558401;
			
			// aapt resource value: 0x7f0d0002
			public const int AppIconForeground = 2131558402;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public class Raw {
			
			// aapt resource value: 0x7f0f0000
			public const int ConnectionLostSound = 2131689472;
			
			// aapt resource value: 0x7f0f0001
			public const int EventsSyncedAlert = 2131689473;
			
			// aapt resource value: 0x7f0f0001
			public const int synced_data = 2131689473;
			
			// aapt resource value: 0x7f0f0000
			public const int SystemDisconnected = 2131689472;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public class Plurals {
			
			// aapt resource value: 0x7f0e0000
			public const int mtrl_badge_content_description = 2131623936;
			
			static Plurals() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Plurals() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f100009
			public const int abc_action_bar_home_description = 2131755017;
			
			// aapt resource value: 0x7f10000a
			public const int abc_action_bar_up_description = 2131755018;
			
			// aapt resource value: 0x7f10000b
			public const int abc_action_menu_overflow_description = 2131755019;
			
			// aapt resource value: 0x7f10000c
			public const int abc_action_mode_done = 2131755020;
			
			// aapt resource value: 0x7f10000d
			public const int abc_activity_chooser_view_see_all = 2131755021;
			
			// aapt resource value: 0x7f10000e
			public const int abc_activitychooserview_choose_application = 2131755022;
			
			// aapt resource value: 0x7f10000f
			public const int abc_capital_off = 2131755023;
			
			// aapt resource value: 0x7f100010
			public const int abc_capital_on = 2131755024;
			
			// aapt resource value: 0x7f100011
			public const int abc_menu_alt_shortcut_label = 2131755025;
			
			// aapt resource value: 0x7f100012
			public const int abc_menu_ctrl_shortcut_label = 2131755026;
			
			// aapt resource value: 0x7f100013
			public const int abc_menu_delete_shortcut_label = 2131755027;
			
			// aapt resource value: 0x7f100014
			public const int abc_menu_enter_shortcut_label = 2131755028;
			
			// aapt resource value: 0x7f100015
			public const int abc_menu_function_shortcut_label = 2131755029;
			
			// aapt resource value: 0x7f100016
			public const int abc_menu_meta_shortcut_label = 2131755030;
			
			// aapt resource value: 0x7f100017
			public const int abc_menu_shift_shortcut_label = 2131755031;
			
			// aapt resource value: 0x7f100018
			public const int abc_menu_space_shortcut_label = 2131755032;
			
			// aapt resource value: 0x7f100019
			public const int abc_menu_sym_shortcut_label = 2131755033;
			
			// aapt resource value: 0x7f10001a
			public const int abc_prepend_shortcut_label = 2131755034;
			
			// aapt resource value: 0x7f10001b
			public const int abc_search_hint = 2131755035;
			
			// aapt resource value: 0x7f10001c
			public const int abc_searchview_description_clear = 2131755036;
			
			// aapt resource value: 0x7f10001d
			public const int abc_searchview_description_query = 2131755037;
			
			// aapt resource value: 0x7f10001e
			public const int abc_searchview_description_search = 2131755038;
			
			// aapt resource value: 0x7f10001f
			public const int abc_searchview_description_submit = 2131755039;
			
			// aapt resource value: 0x7f100020
			public const int abc_searchview_description_voice = 2131755040;
			
			// aapt resource value: 0x7f100021
			public const int abc_shareactionprovider_share_with = 2131755041;
			
			// aapt resource value: 0x7f100022
			public const int abc_shareactionprovider_share_with_application = 2131755042;
			
			// aapt resource value: 0x7f100023
			public const int abc_toolbar_collapse_description = 2131755043;
			
			// aapt resource value: 0x7f100024
			public const int appbar_scrolling_view_behavior = 2131755044;
			
			// aapt resource value: 0x7f100000
			public const int ApplicationShortcutName = 2131755008;
			
			// aapt resource value: 0x7f100025
			public const int bottom_sheet_behavior = 2131755045;
			
			// aapt resource value: 0x7f100026
			public const int character_counter_content_description = 2131755046;
			
			// aapt resource value: 0x7f100027
			public const int character_counter_overflowed_content_description = 2131755047;
			
			// aapt resource value: 0x7f100028
			public const int character_counter_pattern = 2131755048;
			
			// aapt resource value: 0x7f100029
			public const int chip_text = 2131755049;
			
			// aapt resource value: 0x7f10002a
			public const int clear_text_end_icon_content_description = 2131755050;
			
			// aapt resource value: 0x7f10002b
			public const int copy = 2131755051;
			
			// aapt resource value: 0x7f10002c
			public const int error_icon_content_description = 2131755052;
			
			// aapt resource value: 0x7f100001
			public const int EventCommunicationServiceLabel = 2131755009;
			
			// aapt resource value: 0x7f10002d
			public const int expand_button_title = 2131755053;
			
			// aapt resource value: 0x7f10002e
			public const int exposed_dropdown_menu_content_description = 2131755054;
			
			// aapt resource value: 0x7f10002f
			public const int fab_transformation_scrim_behavior = 2131755055;
			
			// aapt resource value: 0x7f100030
			public const int fab_transformation_sheet_behavior = 2131755056;
			
			// aapt resource value: 0x7f100031
			public const int hide_bottom_view_on_scroll_behavior = 2131755057;
			
			// aapt resource value: 0x7f100032
			public const int icon_content_description = 2131755058;
			
			// aapt resource value: 0x7f100002
			public const int MainNavigationActivityCloseDrawerAccess = 2131755010;
			
			// aapt resource value: 0x7f100003
			public const int MainNavigationActivityOpenDrawerAccess = 2131755011;
			
			// aapt resource value: 0x7f100004
			public const int MdmManagedSettingsWarning = 2131755012;
			
			// aapt resource value: 0x7f100005
			public const int MdmMobilityServerHostnameTitle = 2131755013;
			
			// aapt resource value: 0x7f100006
			public const int MdmMobilityServerPortTitle = 2131755014;
			
			// aapt resource value: 0x7f100007
			public const int MdmPrimaryServerHostnameTitle = 2131755015;
			
			// aapt resource value: 0x7f100008
			public const int MdmPrimaryServerPortTitle = 2131755016;
			
			// aapt resource value: 0x7f100033
			public const int mtrl_badge_numberless_content_description = 2131755059;
			
			// aapt resource value: 0x7f100034
			public const int mtrl_chip_close_icon_content_description = 2131755060;
			
			// aapt resource value: 0x7f100035
			public const int mtrl_exceed_max_badge_number_suffix = 2131755061;
			
			// aapt resource value: 0x7f100036
			public const int mtrl_picker_a11y_next_month = 2131755062;
			
			// aapt resource value: 0x7f100037
			public const int mtrl_picker_a11y_prev_month = 2131755063;
			
			// aapt resource value: 0x7f100038
			public const int mtrl_picker_announce_current_selection = 2131755064;
			
			// aapt resource value: 0x7f100039
			public const int mtrl_picker_cancel = 2131755065;
			
			// aapt resource value: 0x7f10003a
			public const int mtrl_picker_confirm = 2131755066;
			
			// aapt resource value: 0x7f10003b
			public const int mtrl_picker_date_header_selected = 2131755067;
			
			// aapt resource value: 0x7f10003c
			public const int mtrl_picker_date_header_title = 2131755068;
			
			// aapt resource value: 0x7f10003d
			public const int mtrl_picker_date_header_unselected = 2131755069;
			
			// aapt resource value: 0x7f10003e
			public const int mtrl_picker_day_of_week_column_header = 2131755070;
			
			// aapt resource value: 0x7f10003f
			public const int mtrl_picker_invalid_format = 2131755071;
			
			// aapt resource value: 0x7f100040
			public const int mtrl_picker_invalid_format_example = 2131755072;
			
			// aapt resource value: 0x7f100041
			public const int mtrl_picker_invalid_format_use = 2131755073;
			
			// aapt resource value: 0x7f100042
			public const int mtrl_picker_invalid_range = 2131755074;
			
			// aapt resource value: 0x7f100043
			public const int mtrl_picker_navigate_to_year_description = 2131755075;
			
			// aapt resource value: 0x7f100044
			public const int mtrl_picker_out_of_range = 2131755076;
			
			// aapt resource value: 0x7f100045
			public const int mtrl_picker_range_header_only_end_selected = 2131755077;
			
			// aapt resource value: 0x7f100046
			public const int mtrl_picker_range_header_only_start_selected = 2131755078;
			
			// aapt resource value: 0x7f100047
			public const int mtrl_picker_range_header_selected = 2131755079;
			
			// aapt resource value: 0x7f100048
			public const int mtrl_picker_range_header_title = 2131755080;
			
			// aapt resource value: 0x7f100049
			public const int mtrl_picker_range_header_unselected = 2131755081;
			
			// aapt resource value: 0x7f10004a
			public const int mtrl_picker_save = 2131755082;
			
			// aapt resource value: 0x7f10004b
			public const int mtrl_picker_text_input_date_hint = 2131755083;
			
			// aapt resource value: 0x7f10004c
			public const int mtrl_picker_text_input_date_range_end_hint = 2131755084;
			
			// aapt resource value: 0x7f10004d
			public const int mtrl_picker_text_input_date_range_start_hint = 2131755085;
			
			// aapt resource value: 0x7f10004e
			public const int mtrl_picker_text_input_day_abbr = 2131755086;
			
			// aapt resource value: 0x7f10004f
			public const int mtrl_picker_text_input_month_abbr = 2131755087;
			
			// aapt resource value: 0x7f100050
			public const int mtrl_picker_text_input_year_abbr = 2131755088;
			
			// aapt resource value: 0x7f100051
			public const int mtrl_picker_toggle_to_calendar_input_mode = 2131755089;
			
			// aapt resource value: 0x7f100052
			public const int mtrl_picker_toggle_to_day_selection = 2131755090;
			
			// aapt resource value: 0x7f100053
			public const int mtrl_picker_toggle_to_text_input_mode = 2131755091;
			
			// aapt resource value: 0x7f100054
			public const int mtrl_picker_toggle_to_year_selection = 2131755092;
			
			// aapt resource value: 0x7f100055
			public const int not_set = 2131755093;
			
			// aapt resource value: 0x7f100056
			public const int password_toggle_content_description = 2131755094;
			
			// aapt resource value: 0x7f100057
			public const int path_password_eye = 2131755095;
			
			// aapt resource value: 0x7f100058
			public const int path_password_eye_mask_strike_through = 2131755096;
			
			// aapt resource value: 0x7f100059
			public const int path_password_eye_mask_visible = 2131755097;
			
			// aapt resource value: 0x7f10005a
			public const int path_password_strike_through = 2131755098;
			
			// aapt resource value: 0x7f10005b
			public const int preference_copied = 2131755099;
			
			// aapt resource value: 0x7f10005c
			public const int search_menu_title = 2131755100;
			
			// aapt resource value: 0x7f10005d
			public const int status_bar_notification_info_overflow = 2131755101;
			
			// aapt resource value: 0x7f10005e
			public const int summary_collapsed_preference_list = 2131755102;
			
			// aapt resource value: 0x7f10005f
			public const int v7_preference_off = 2131755103;
			
			// aapt resource value: 0x7f100060
			public const int v7_preference_on = 2131755104;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f120000
			public const int NfcConfigurationXML = 2131886080;
			
			// aapt resource value: 0x7f120001
			public const int preferences = 2131886081;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
