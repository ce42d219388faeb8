// Android resource ids of the app, kept in step with the files under Resources/.
namespace FenlaVio.Droid
{
    public partial class Resource
    {
        public static partial class Color
        {
            public const int ts_orange = 0x7f050000;
        }

        public static partial class Drawable
        {
            public const int custom_page_indicator = 0x7f070000;
            public const int ic_appicon = 0x7f070001;
            public const int logo = 0x7f070002;
            public const int mySmile = 0x7f070003;
            public const int okular_dot = 0x7f070004;
            public const int welcome_wizard_9_lip_retractor = 0x7f070005;
        }

        public static partial class Id
        {
            public const int activity_login_signup_patient_button = 0x7f0a0000;
            public const int authFragment = 0x7f0a0001;
            public const int backgroundImageView = 0x7f0a0002;
            public const int bg_cover = 0x7f0a0003;
            public const int bg_cover_animation = 0x7f0a0004;
            public const int bottom_layout = 0x7f0a0005;
            public const int buttonReload = 0x7f0a0006;
            public const int cancel_button = 0x7f0a0007;
            public const int case_downloader_fragment = 0x7f0a0008;
            public const int circularLoadingView = 0x7f0a0009;
            public const int ComparisonViewsHost = 0x7f0a000a;
            public const int continue_button = 0x7f0a000b;
            public const int description = 0x7f0a000c;
            public const int fragment_signup_action_button = 0x7f0a000d;
            public const int fragment_signup_back_button = 0x7f0a000e;
            public const int fragment_signup_signup_password_clearLogin = 0x7f0a000f;
            public const int fragment_signup_signup_username_clearLogin = 0x7f0a0010;
            public const int fragment_signup_title = 0x7f0a0011;
            public const int fragment_smile_design_before_imageView = 0x7f0a0012;
            public const int fragment_smile_design_circularLoadingView = 0x7f0a0013;
            public const int fragment_smile_design_image_container = 0x7f0a0014;
            public const int fragment_smile_design_image_mask = 0x7f0a0015;
            public const int fragment_smile_design_progress = 0x7f0a0016;
            public const int ib_close = 0x7f0a0017;
            public const int ibNext = 0x7f0a0018;
            public const int ibPrevious = 0x7f0a0019;
            public const int ivIcon = 0x7f0a001a;
            public const int listItem_case_bottomCoverView = 0x7f0a001b;
            public const int listItem_case_doctorImagesView = 0x7f0a001c;
            public const int listItem_case_topCoverView = 0x7f0a001d;
            public const int loading_bar = 0x7f0a001e;
            public const int loading_indicator = 0x7f0a001f;
            public const int loading_layout = 0x7f0a0020;
            public const int login_action_button = 0x7f0a0021;
            public const int login_back_button = 0x7f0a0022;
            public const int menu_button = 0x7f0a0023;
            public const int model3DRender = 0x7f0a0024;
            public const int modelToolbar = 0x7f0a0025;
            public const int navigation_3dmodel = 0x7f0a0026;
            public const int navigation_keycard_image = 0x7f0a0027;
            public const int navigation_smile_design = 0x7f0a0028;
            public const int nestedScrollableHost = 0x7f0a0029;
            public const int pageIndicator = 0x7f0a002a;
            public const int password_clear_password = 0x7f0a002b;
            public const int refresh_view = 0x7f0a002c;
            public const int render_content = 0x7f0a002d;
            public const int repeat_password_text_view = 0x7f0a002e;
            public const int scans_container_view = 0x7f0a002f;
            public const int scans_header_text_view = 0x7f0a0030;
            public const int screenshot_blitz = 0x7f0a0031;
            public const int shareImageFragment_closeButton = 0x7f0a0032;
            public const int shareImageFragment_constraintLayout = 0x7f0a0033;
            public const int shareImageFragment_image = 0x7f0a0034;
            public const int shareImageFragment_shareButton = 0x7f0a0035;
            public const int signup_logo = 0x7f0a0036;
            public const int smile_design_container_view = 0x7f0a0037;
            public const int smile_design_header_text_view = 0x7f0a0038;
            public const int subtitle = 0x7f0a0039;
            public const int title = 0x7f0a003d;
            public const int title_text_view = 0x7f0a003e;
            public const int toolbarButtonLowerJaw = 0x7f0a003f;
            public const int toolbarButtonTexture = 0x7f0a0040;
            public const int toolbarButtonUpperJaw = 0x7f0a0041;
            public const int toolbarButtonUpperLowerJaw = 0x7f0a0042;
            public const int toolbarDelimiterLeft = 0x7f0a0043;
            public const int toolbarDelimiterLeftBottom = 0x7f0a0044;
            public const int toolbarDelimiterRight = 0x7f0a0045;
            public const int tv_close = 0x7f0a0046;
            public const int tvBody = 0x7f0a0047;
            public const int tvPosition = 0x7f0a0048;
            public const int tvSubTitle = 0x7f0a0049;
            public const int tvTitle = 0x7f0a004a;
            public const int vpGuide = 0x7f0a004b;
            public const int clear_login_text_clear = 0x7f0a004c;
            public const int clear_login_text_edit = 0x7f0a004d;
            public const int login_button = 0x7f0a004e;
            public const int login_cover = 0x7f0a004f;
            public const int login_demo_button = 0x7f0a0050;
            public const int login_logo = 0x7f0a0051;
            public const int login_progress = 0x7f0a0052;
            public const int dialog_cancel_button = 0x7f0a0053;
            public const int dialog_message = 0x7f0a0054;
            public const int dialog_ok_button = 0x7f0a0055;
            public const int dialog_title = 0x7f0a0056;
        }

        public static partial class Layout
        {
            public const int activity_auth = 0x7f0c0000;
            public const int activity_mainview = 0x7f0c0001;
            public const int custom_viewer_bottom_navigation_view = 0x7f0c0002;
            public const int fragment_3d_model = 0x7f0c0003;
            public const int fragment_case_downloader = 0x7f0c0004;
            public const int fragment_share_image = 0x7f0c0005;
            public const int fragment_signup = 0x7f0c0006;
            public const int fragment_smile_design = 0x7f0c0007;
            public const int guides_closing_guide_view = 0x7f0c0008;
            public const int loading_view = 0x7f0c0009;
            public const int login_signup_quick_guide = 0x7f0c000a;
            public const int ModelToolbar = 0x7f0c000b;
            public const int quick_guide_fragment_view = 0x7f0c000c;
            public const int quick_guide_model_view__fragment = 0x7f0c000d;
            public const int quick_guide_nav_fragment_view = 0x7f0c000e;
            public const int quick_guide_share_fragment_view = 0x7f0c000f;
            public const int quick_guide_view = 0x7f0c0010;
            public const int signup_new_password_view = 0x7f0c0011;
            public const int clear_login_text = 0x7f0c0012;
            public const int fragment_login = 0x7f0c0013;
            public const int lock_screen_view = 0x7f0c0014;
            public const int message_dialog = 0x7f0c0015;
        }

        public static partial class Mipmap
        {
            public const int ic_launcher = 0x7f0d0000;
            public const int ic_launcher_round = 0x7f0d0001;
        }

        public static partial class String
        {
            public const int activity_login_create_account_button = 0x7f110000;
            public const int activity_login_email_placeholder = 0x7f110001;
            public const int activity_login_mandatory_logout_signout_message = 0x7f110002;
            public const int activity_login_mandatory_logout_title = 0x7f110003;
            public const int activity_login_problem_occurred = 0x7f110004;
            public const int ApplicationName = 0x7f110005;
            public const int back = 0x7f110006;
            public const int Cancel = 0x7f110007;
            public const int check_connection_and_try_again = 0x7f110008;
            public const int close_text = 0x7f110009;
            public const int closing_guide_subtitle = 0x7f11000a;
            public const int closing_guide_title = 0x7f11000b;
            public const int DownloadingSmileDesignFailed = 0x7f11000c;
            public const int error_login_message = 0x7f11000d;
            public const int error_login_title = 0x7f11000e;
            public const int files_not_yet_available = 0x7f11000f;
            public const int fragment_signup_continue_button = 0x7f110010;
            public const int fragment_signup_pin_or_sender_id_placeholder = 0x7f110011;
            public const int fragment_signup_title = 0x7f110012;
            public const int fragment_signup_wrong_email_message = 0x7f110013;
            public const int fragment_smile_design_indicator_error = 0x7f110014;
            public const int fragment_smile_design_indicator_error_click_retry = 0x7f110015;
            public const int fragment_smile_design_indicator_preparing = 0x7f110016;
            public const int fragment_smile_design_indicator_take_time = 0x7f110017;
            public const int LoadingModelsFailed = 0x7f110018;
            public const int Logout = 0x7f110019;
            public const int LogoutMessage = 0x7f11001a;
            public const int LogoutTitle = 0x7f11001b;
            public const int NoModelsAvailable = 0x7f11001c;
            public const int password_error_message = 0x7f11001d;
            public const int password_hint = 0x7f11001e;
            public const int password_requirement_error_message = 0x7f11001f;
            public const int please_try_again_later = 0x7f110020;
            public const int previewShared = 0x7f110021;
            public const int progress_downloading_case_files = 0x7f110022;
            public const int progress_loading_case = 0x7f110023;
            public const int progress_waiting_for_data = 0x7f110024;
            public const int quick_guide_model_view = 0x7f110025;
            public const int quick_guide_navigation = 0x7f110026;
            public const int quick_guide_share = 0x7f110027;
            public const int reload = 0x7f110028;
            public const int Restorations = 0x7f110029;
            public const int server_error_title = 0x7f11002a;
            public const int share = 0x7f11002b;
            public const int signup_account_created_message = 0x7f11002c;
            public const int signup_account_created_title = 0x7f11002d;
            public const int signup_error_title = 0x7f11002e;
            public const int signup_new_repeat_password_hint = 0x7f11002f;
            public const int signup_new_title = 0x7f110030;
            public const int signup_password_action = 0x7f110031;
            public const int signup_password_error_message = 0x7f110032;
            public const int signup_quick_guide_text = 0x7f110033;
            public const int SmileDesign = 0x7f110034;
            public const int something_went_wrong = 0x7f110035;
            public const int UpdatingOrderFailed = 0x7f110036;
            public const int welcome_guide_gestures = 0x7f110037;
            public const int welcome_guide_intro = 0x7f110038;
            public const int welcome_guide_intro_subheader = 0x7f110039;
            public const int welcome_guide_smile_design = 0x7f11003a;
            public const int welcome_guide_smile_design_body = 0x7f11003b;
            public const int welcome_guide_welcome = 0x7f11003c;
            public const int wrong_user_type_message = 0x7f11003d;
            public const int login_button = 0x7f11003e;
            public const int login_demo_button = 0x7f11003f;
            public const int dialog_ok = 0x7f110040;
            public const int error_no_internet = 0x7f110041;
            public const int error_authentication_failed = 0x7f110042;
            public const int error_incorrect_credentials = 0x7f110043;
            public const int error_timeout = 0x7f110044;
            public const int error_canceled = 0x7f110045;
            public const int error_request_failed = 0x7f110046;
        }
    }
}

// The shared library's resources; Xamarin gives them the app's ids.
namespace LanlaZa.Mobile.Droid.Shared
{
    public partial class Resource
    {
        public static partial class Id
        {
            public const int activity_login_signup_patient_button = global::FenlaVio.Droid.Resource.Id.activity_login_signup_patient_button;
            public const int clear_login_text_clear = global::FenlaVio.Droid.Resource.Id.clear_login_text_clear;
            public const int clear_login_text_edit = global::FenlaVio.Droid.Resource.Id.clear_login_text_edit;
            public const int login_button = global::FenlaVio.Droid.Resource.Id.login_button;
            public const int login_cover = global::FenlaVio.Droid.Resource.Id.login_cover;
            public const int login_demo_button = global::FenlaVio.Droid.Resource.Id.login_demo_button;
            public const int login_logo = global::FenlaVio.Droid.Resource.Id.login_logo;
            public const int login_progress = global::FenlaVio.Droid.Resource.Id.login_progress;
            public const int dialog_cancel_button = global::FenlaVio.Droid.Resource.Id.dialog_cancel_button;
            public const int dialog_message = global::FenlaVio.Droid.Resource.Id.dialog_message;
            public const int dialog_ok_button = global::FenlaVio.Droid.Resource.Id.dialog_ok_button;
            public const int dialog_title = global::FenlaVio.Droid.Resource.Id.dialog_title;
        }

        public static partial class Layout
        {
            public const int clear_login_text = global::FenlaVio.Droid.Resource.Layout.clear_login_text;
            public const int fragment_login = global::FenlaVio.Droid.Resource.Layout.fragment_login;
            public const int lock_screen_view = global::FenlaVio.Droid.Resource.Layout.lock_screen_view;
            public const int message_dialog = global::FenlaVio.Droid.Resource.Layout.message_dialog;
            public const int guides_closing_guide_view = global::FenlaVio.Droid.Resource.Layout.guides_closing_guide_view;
        }

        public static partial class String
        {
            public const int Cancel = global::FenlaVio.Droid.Resource.String.Cancel;
            public const int Logout = global::FenlaVio.Droid.Resource.String.Logout;
            public const int dialog_ok = global::FenlaVio.Droid.Resource.String.dialog_ok;
            public const int error_no_internet = global::FenlaVio.Droid.Resource.String.error_no_internet;
            public const int error_authentication_failed = global::FenlaVio.Droid.Resource.String.error_authentication_failed;
            public const int error_incorrect_credentials = global::FenlaVio.Droid.Resource.String.error_incorrect_credentials;
            public const int error_timeout = global::FenlaVio.Droid.Resource.String.error_timeout;
            public const int error_canceled = global::FenlaVio.Droid.Resource.String.error_canceled;
            public const int error_request_failed = global::FenlaVio.Droid.Resource.String.error_request_failed;
        }
    }
}
