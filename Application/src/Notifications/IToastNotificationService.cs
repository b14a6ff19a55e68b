/*
 * Shows a message to the user at one of four levels: error, information, success or warning.
 */
namespace Application.Notifications
{
    public interface IToastNotificationService
    {
        void ShowError(string message);
        void ShowInformation(string message);
        void ShowSuccess(string message);
        void ShowWarning(string message);
    }
}
