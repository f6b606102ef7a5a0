/*
 * Loads its markup and binds it to a new SettingsViewModel, one for each view.
 */
using System.Windows.Controls;
using ObdaDex.ViewModels;

namespace ObdaDex.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
            DataContext = new SettingsViewModel();
        }
    }
}
