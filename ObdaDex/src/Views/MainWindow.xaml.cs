using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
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
        private bool restoringSelection;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel();
            TopMenu.DataContext = new TopMenuViewModel();
            DevicesTab.DataContext = deviceList;
            LinksTab.DataContext = links;
            deviceList.PropertyChanged += DeviceList_PropertyChanged;
            ProgressOverlay.DataContext = new ProgressBarViewModel();
        }

        /// <summary>
        /// A new Devices list clears the grid's selection; the rows of App.SelectedDevices are
        /// selected again once the binding has handed the grid the new list.
        /// </summary>
        private void DeviceList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Devices" || e.PropertyName == "SelectedDevices")
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Action)(() =>
                {
                    object[] selected = deviceList.SelectedDevices ?? new object[0];
                    if (selected.Length == DeviceGrid.SelectedItems.Count && selected.All(DeviceGrid.SelectedItems.Contains)) return;
                    restoringSelection = true;
                    DeviceGrid.SelectedItems.Clear();
                    foreach (object item in selected) DeviceGrid.SelectedItems.Add(item);
                    restoringSelection = false;
                }));
        }

        /// <summary>
        /// A rebuilt list removes rows that are no longer in the grid; only a selection the user
        /// makes is written on.
        /// </summary>
        private static bool IsRebuild(DataGrid grid, SelectionChangedEventArgs e)
        {
            return e.RemovedItems.Cast<object>().Any(o => !grid.Items.Contains(o));
        }

        private void DeviceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // a restore is already App's selection
            if (restoringSelection || IsRebuild(DeviceGrid, e)) return;
            deviceList.SelectedDevices = DeviceGrid.SelectedItems.Cast<object>().ToArray();
        }

        private void DeviceGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // A power data joiner or legacy device has no universe or address to edit.
            DeviceItemViewModel row = e.Row.Item as DeviceItemViewModel;
            if (row != null && ((e.Column == UniverseColumn && !row.DmxUniverseEditable) || (e.Column == AddressColumn && !row.DmxAddressEditable)))
            {
                e.Cancel = true;
                return;
            }
            App.DeviceBeingEdited = (e.Row.Item as DeviceItemViewModel)?.Device;
        }

        private void DeviceGrid_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            App.DeviceBeingEdited = null;
        }

        private void LinksGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsRebuild(LinksGrid, e)) return;
            links.SelectedLinks = LinksGrid.SelectedItems.Cast<object>().ToArray();
        }
    }
}
