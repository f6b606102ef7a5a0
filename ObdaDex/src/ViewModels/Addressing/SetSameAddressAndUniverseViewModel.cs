/*
 * Dialog view model that gives every device in a grid the same universe and start address. Devices
 * builds a new row per entry in App.SelectedDevices on each read. ApplyConfiguration takes the
 * grid's records in their sorted display order, unwraps each row's device, and passes them with
 * Universe and Address to AutoAddressController.SetAllToSame.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ObdaDex.Commands;
using ObdaDex.Controllers;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using ZaldaNor;

namespace ObdaDex.ViewModels.Addressing
{
    class SetSameAddressAndUniverseViewModel : BaseViewModel
    {
        XamDataGrid list;

        public ushort Universe { get; set; }
        public ushort _address = 1;
        public ushort Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                // Keeps the 1-based address in 1..512, e.g. 0 becomes 1 and 600 becomes 512. The
                // lower bound matters because SetAllToSame subtracts 1 from it.
                if(_address < 1)
                {
                    _address = 1;
                }
                if(_address>512)
                {
                    _address = 512;
                }
            }
        }

        public ObservableCollection<AddressingDeviceItemViewModel> Devices
        {
            get
            {
                // A new collection with new row objects is built on every read, so rows are not
                // shared between reads.
                ObservableCollection<AddressingDeviceItemViewModel> ret = new ObservableCollection<AddressingDeviceItemViewModel>();

                foreach (var dev in App.SelectedDevices)
                {
                    ret.Add(new AddressingDeviceItemViewModel(dev));
                }
                return ret;
            }
        }

        public SetSameAddressAndUniverseViewModel(XamDataGrid list)
        {
            this.list = list;
        }

        public ICommand ApplyConfiguration
        {
            get
            {
                // A new command is made on each read; it can run only while at least one device is
                // selected.
                return new RelayCommand(obj =>
                {
                    // Devices come from the grid's sorted records, so they follow the order shown
                    // on screen, not the selection order.
                    var dataItems = list.RecordManager.Sorted.Select(o => o.DataItem).Cast<AddressingDeviceItemViewModel>().Select(o => o.Device);
                    AutoAddressController.SetAllToSame(dataItems, Universe, Address);
                }, obj => App.SelectedDevices.Count() > 0);
            }
        }
    }
}
