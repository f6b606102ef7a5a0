/*
 * Lets the user address the selected devices that have a mode, choosing one of two packing schemes
 * through a pair of mutually exclusive boolean properties. Applying reads the devices back from
 * the grid's sorted records rather than from Devices, so they are addressed in the order the user
 * sees. The universe and address offsets are then passed to the AutoAddressController method for
 * the chosen scheme.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ObdaDex.Commands;
using ObdaDex.Controllers;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using ZaldaNor;
using ZaldaNor.Models.Interfaces.Configurations;

namespace ObdaDex.ViewModels.Addressing
{
    /// <summary>
    /// Addresses the selected mode-configurable devices either packed into consecutive universes or
    /// one universe per fixture.
    /// </summary>
    class ConfigureSelectedDevicesViewModel : BaseViewModel
    {
        XamDataGrid list;
        public enum CompressionType { Compressed, FixturePerUniverse };
        /// <summary>
        /// Defaults to Compressed, the enum's first member, so that option starts checked.
        /// </summary>
        public CompressionType SelectedCompression { get; set; }
        public bool CompressionCompressedChecked
        {
            get
            {
                return SelectedCompression == CompressionType.Compressed;
            }
            set
            {
                // The written value is ignored, so any write selects Compressed; both names are
                // raised so the other option's check mark clears as well.
                SelectedCompression = CompressionType.Compressed;
                NotifyPropertyChanged("CompressionCompressedChecked");
                NotifyPropertyChanged("CompressionCompressedUniversePerFixture");
            }
        }
        public bool CompressionCompressedUniversePerFixture
        {
            get
            {
                return SelectedCompression == CompressionType.FixturePerUniverse;
            }
            set
            {
                // As above, any write selects FixturePerUniverse and both bound options are
                // refreshed together.
                SelectedCompression = CompressionType.FixturePerUniverse;
                NotifyPropertyChanged("CompressionCompressedChecked");
                NotifyPropertyChanged("CompressionCompressedUniversePerFixture");
            }
        }

        /// <summary>
        /// Passed on unchanged, with no range check, unlike AddressOffset.
        /// </summary>
        public ushort UniverseOffset { get; set; }
        public ushort _addressOffset = 0;
        /// <summary>
        /// Clamped to 0..511, a 0-based channel within a 512-channel universe; the lower check can
        /// never fire on an unsigned value.
        /// </summary>
        public ushort AddressOffset
        {
            get
            {
                return _addressOffset;
            }
            set
            {
                // Only the upper bound takes effect, so a value of 600 is stored as 511; unlike
                // the 1-based Address elsewhere, this is already 0-based.
                _addressOffset = value;
                if(_addressOffset < 0)
                {
                    _addressOffset = 0;
                }
                if(_addressOffset > 511)
                {
                    _addressOffset = 511;
                }
            }
        }

        public ObservableCollection<AddressingDeviceItemViewModel> Devices
        {
            get
            {
                // Each read builds a new collection of new rows, each subscribing to its device's
                // events.
                ObservableCollection<AddressingDeviceItemViewModel> ret = new ObservableCollection<AddressingDeviceItemViewModel>();

                // Only devices with a mode are listed, because packing needs each mode's
                // footprint.
                foreach (var dev in App.SelectedDevices.Where(o => o is IModeConfiguration))
                {
                    ret.Add(new AddressingDeviceItemViewModel(dev));
                }
                return ret;
            }
        }

        public ConfigureSelectedDevicesViewModel(XamDataGrid list)
        {
            this.list = list;
        }

        public ICommand ApplyConfiguration
        {
            get
            {
                // A new command is built on every read; it can run only while at least one
                // selected device has a mode, the same filter Devices uses.
                return new RelayCommand(obj =>
                {
                    if (SelectedCompression == CompressionType.FixturePerUniverse)
                    {
                        // Devices are addressed in the grid's displayed sort order.
                        var dataItems = list.RecordManager.Sorted.Select(o => o.DataItem).Cast<AddressingDeviceItemViewModel>().Select(o => o.Device);
                        // Both schemes receive the same sorted device sequence and the same two
                        // offsets; only the controller method differs.
                        AutoAddressController.AddressUniversePerFixture(dataItems, UniverseOffset, AddressOffset);
                    }
                    else if(SelectedCompression == CompressionType.Compressed)
                    {
                        var dataItems = list.RecordManager.Sorted.Select(o => o.DataItem).Cast<AddressingDeviceItemViewModel>().Select(o => o.Device);
                        AutoAddressController.CompressUniverse(dataItems, UniverseOffset, AddressOffset);
                    }
                }, obj => App.SelectedDevices.Any(o => o is IModeConfiguration));
            }
        }
    }
}
