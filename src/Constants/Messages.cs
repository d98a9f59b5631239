/*
 * Holds login message strings and, under Service, the same element-name strings that
 * TargetNames.Service holds. The ServerError text here differs from AppConstants.ErrorMessages by
 * asking the user to retry later.
 */
using System.Windows;

namespace ELSAZO.App.Constants
{
    class Messages
    {
        public static class Login
        {
            public const string UserIdMissing = "아이디를 입력하세요.";
            public const string PasswordMissing = "비밀번호를 입력하세요.";
            public const string LoginFailed = "아이디 / 비밀번호가 일치하지 않습니다.";
            public const string ServerError = "네트워크 통신이 원활하지 않습니다.\n잠시 후 다시 시도해주세요.";
        }


        public static class Service
        {
            public const string Grid = "ServiceGrid";
            public const string RefreshBtn = "RefreshButton";
            public const string ErrorBlock = "ServiceErrorBlock";
        }
    }
}
