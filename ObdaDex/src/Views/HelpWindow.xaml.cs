/*
 * A user control whose content comes wholly from its XAML markup.
 */
using System.Windows.Controls;

namespace ObdaDex.Views
{
    public partial class HelpWindow : UserControl
    {
        public HelpWindow()
        {
            InitializeComponent();

        }
    }
}
