using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;
using ObdaDex.ViewModels;
using ObdaDex.ViewModels.Links;

namespace ObdaDex.Views
{
    /// <summary>
    /// The main window: top menu, device grid, links grid, progress overlay, settings and help.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly DeviceListViewModel deviceList = new DeviceListViewModel(DialogCoordinator.Instance);
        private readonly LinksViewModel links = new LinksViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel();
            TopMenu.DataContext = new TopMenuViewModel();
            DeviceGrid.DataContext = deviceList;
            LinksGrid.DataContext = links;
            ProgressOverlay.DataContext = new ProgressBarViewModel();
        }

        private void DeviceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            deviceList.SelectedDevices = DeviceGrid.SelectedItems.Cast<object>().ToArray();
        }

        private void DeviceGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            App.DeviceBeingEdited = (e.Row.Item as DeviceItemViewModel)?.Device;
        }

        private void DeviceGrid_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            App.DeviceBeingEdited = null;
        }

        private void LinksGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            links.SelectedLinks = LinksGrid.SelectedItems.Cast<object>().ToArray();
        }
    }
}
