/*
 * Shows the program's alert, confirm and progress boxes. contents is { title, message }, as in
 * AppConstants.PopupMessages. The boxes are owned by the main window while it is visible.
 */
using ELSAZO.App.Services.Interface;
using ELSAZO.App.Views.MessageBox;
using System.Windows;

namespace ELSAZO.App.Services
{
    public class DialogService : IDialogService
    {
        private static Window? Owner =>
            Application.Current?.MainWindow is { IsVisible: true } main ? main : null;

        public void ShowAlert(string[] contents)
        {
            new AlertBox(contents, Owner).ShowDialog();
        }

        public bool ShowConfirm(string[] contents)
        {
            var box = new ConfirmBoxType2(contents, Owner);
            box.ShowDialog();
            return box.Result;
        }

        public bool ShowConfirm(string id, string[] contents)
        {
            var box = new ConfirmBoxType1(id, contents, Owner);
            box.ShowDialog();
            return box.Result;
        }

        /// <summary>
        /// 접속중 창을 띄우고 돌려줍니다. 호출한 쪽이 Close_Box()로 닫습니다.
        /// </summary>
        public ConnectingBox ConnectingBox()
        {
            var box = new ConnectingBox(Owner);
            box.Show();
            return box;
        }

        /// <summary>
        /// 접속 해제중 창을 띄우고 돌려줍니다. 호출한 쪽이 Close_Box()로 닫습니다.
        /// </summary>
        public DisConnectingBox DisConnectingBox()
        {
            var box = new DisConnectingBox(Owner);
            box.Show();
            return box;
        }
    }
}
