/*
 * Shows one message string, put into its Message text block when it is built.
 */
using System.Windows.Controls;

namespace ObdaDex.Views
{
    public partial class DialogPopup : UserControl
    {
        public DialogPopup(string message)
        {
            InitializeComponent();
            Message.Text = message;
        }
    }
}
