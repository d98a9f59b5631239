using ELSAZO.App.Views.MessageBox;

namespace ELSAZO.App.Services.Interface
{
    /// <summary>
    /// Dialog operations for view models: alerts and confirms take a title/body pair, and two
    /// methods return connection progress boxes.
    /// </summary>
    public interface IDialogService
    {
        void ShowAlert(string[] contents);
        bool ShowConfirm(string[] contents);
        bool ShowConfirm(string id, string[] contents);
        ConnectingBox ConnectingBox();
        DisConnectingBox DisConnectingBox();
    }
}
