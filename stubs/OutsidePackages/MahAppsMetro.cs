// Stand-in for MahApps.Metro's message dialogs (IDialogCoordinator, DialogCoordinator, MessageDialogResult):
// only the members ObdaDex calls. The message is shown in a plain WPF message box.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult { Canceled, Negative, Affirmative }

    public interface IDialogCoordinator
    {
        Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message);
    }

    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message)
        {
            var dispatcher = Application.Current.Dispatcher;
            return dispatcher.InvokeAsync(() => MessageBox.Show(message, title) == MessageBoxResult.OK
                ? MessageDialogResult.Affirmative : MessageDialogResult.Negative).Task;
        }
    }
}
