/*
 * Loads the markup first, so that its Grid element exists, then builds the view model around that
 * Grid.
 */
using System.Windows.Controls;
using ObdaDex.ViewModels.Addressing;

namespace ObdaDex.Views.Patch
{
    public partial class SetSameAddressAndUniverseView : UserControl
    {
        public SetSameAddressAndUniverseView()
        {
            InitializeComponent();
            DataContext = new SetSameAddressAndUniverseViewModel(Grid);
        }
    }
}
