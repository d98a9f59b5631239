/*
 * Groups the app's fixed strings and numbers into nested static classes: popup title/body pairs,
 * install file names, brand and endpoint values, display labels, login error texts, shortcut
 * defaults and paging sizes. Nothing here holds state beyond these values. The settings screen
 * reads SettingValue to fill empty shortcut choices and PopupMessages for its alerts.
 */
namespace ELSAZO.App.Constants
{
    class AppConstants
    {
        /// <summary>
        /// Each array is a two-element pair, title first and body second, passed whole to the
        /// dialog service's ShowAlert or ShowConfirm; bodies use \r\n for forced line breaks.
        /// </summary>
        public static class PopupMessages
        {
            public static string[] ConnectFailed = { "접속 실패", "접속에 실패했습니다." };

            public static string[] ForceDisConnected = { "접속 해제", "VPN 접속이 해제되었습니다." };

            public static string[] DuplicateKey = { "단축키 설정", "접속, 해제는 동일한 단축키로\r\n설정할 수 없습니다." };

            public static string[] SettingSaved = { "저장 완료", "변경사항을 저장했습니다." };

            public static string[] LogoutConfirm = { "로그아웃", "로그아웃 하시겠습니까?" };

            public static string[] NetworkError = { "네트워크 오류", "현재 네트워크가 불안정하여\r\n 접속이 원할하지 않습니다." };

            /// <summary>
            /// The body opens with a particle instead of a full sentence, so the caller must put
            /// text in front of it before showing it.
            /// </summary>
            public static string[] DuplicateConnect = { "접속방식 중복", "으로 접속중입니다.\r\n기존 접속 해제 후 새로 접속하시겠습니까?" };
        }
        /// <summary>
        /// These are only names of a folder and files; nothing in this class acts on them.
        /// </summary>
        public static class InitSettings
        {
            public const string DeleteFolderName = "Keys";

            public static string[] DeleteFiles =
            { "ELSAZO.exe", "ELSAZOUpdater.exe" ,"ELSAZO.exe.config"
            };
        }
        public static class BrandInfo
        {
            public const string BrandName = "ELSAZO";
            public const string AppName = "brinobex";
            public const string Entropy = "<ENTROPY_PLACEHOLDER>";

            public const string HomeURL = "https://vpnportal.example";
            public const string AdmURL = "https://adm.vpnportal.example";
            public const string SignupUrl = "https://vpnportal.example/signup";
            public const string findIdUrl = "https://vpnportal.example/user/find-id-pw";

            public const string StaticNormalServiceExtendUrl = "https://vpnportal.example/payment/static-normal";
            public const string StaticBillingServiceExtendUrl = "https://vpnportal.example/payment/static-billing";
            public const string DynamicNormalServiceExtendUrl = "https://vpnportal.example/payment/dynamic-normal";
            public const string DynamicBillingServiceExtendUrl = "https://vpnportal.example/payment/dynamic-billing";
            public const string IpChangeUrl = "https://vpnportal.example/mypage/change-ip";

            /// <summary>
            /// A pipe name and the two command words sent over it; whatever reads the pipe must
            /// compare against these exact strings.
            /// </summary>
            public const string PipeName = "ELSAZOCommandPipe";
            public const string ConnectCommand = "access";
            public const string DisConnectCommand = "disconnect";
            public const string UpdaterExeName = "Updater";
        }
        public static class DisplayTexts
        {
            public const string ServiceTypeStatic = "통신사 고정 아이피";
            public const string ServiceTypeDynamic = "통신사 유동 아이피";
            public const string ServiceTypeEmpty = "이용중 서비스 없음";

            public const string PayTypeNormal = "일반 결제";
            public const string PayTypeBilling = "정기 결제";

            public const string Connecting = "접속중";
            public const string Connected = "접속완료";
            public const string DisConnected = "접속해제";
        }
        public static class ErrorMessages
        {
            public const string UserIdMissing = "아이디를 입력하세요.";
            public const string PasswordMissing = "비밀번호를 입력하세요.";
            public const string LoginFailed = "아이디 / 비밀번호가 일치하지 않습니다.";
            public const string ServerError = "서버와의 통신이 원활하지 않습니다.";
        }

        public static class SettingValue
        {
            /// <summary>
            /// Both defaults hold the same "not used" text. SettingViewModel substitutes them for
            /// an empty saved key and lets both keys equal this value without a duplicate-key
            /// warning.
            /// </summary>
            public const string defaultConnectSelected = "사용 안함";
            public const string defaultDisConnectSelected = "사용 안함";
        }

        public static class ViewPaging
        {
            /// <summary>
            /// Service and notice list requests start at page 1 with 20 items per page.
            /// </summary>
            public const int ServicePage = 1;
            public const int ServicePageSize = 20;


            public const int NoticePage = 1;
            public const int NoticePageSize = 20;
        }


    }
}
