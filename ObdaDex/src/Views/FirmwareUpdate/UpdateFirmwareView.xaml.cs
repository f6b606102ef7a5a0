/*
 * Gives the firmware update view model VPClient.Devices.Copy() when allDevices is set, or else the
 * selected devices, and an empty list when App has no selection yet.
 */
using System.Windows.Controls;
using System.Linq;
using ObdaDex.ViewModels.FirmwareUpdate;
using ZaldaNor;
using ZaldaNor.Models.Devices;

namespace ObdaDex.Views.FirmwareUpdate
{
    public partial class UpdateFirmwareView : UserControl
    {
        public UpdateFirmwareView(bool allDevices)
        {
            InitializeComponent();
            // All devices found, or only the selected ones.
            DataContext = new UpdateFirmwareViewModel(allDevices ? VPClient.Devices.Copy() : (App.SelectedDevices ?? new VPDevice[0]).ToList());
        }
    }
}
