#pragma warning disable 1591

namespace Zentevik.CareTouch.Android {
	
	
	/// <summary>
	///  Resource Designer for application 
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource {
		
		public partial class Id {
			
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
	}
}
#pragma warning restore 1591
