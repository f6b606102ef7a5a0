// Stand-in for Infragistics' XamDataGrid (a grid whose RecordManager.Sorted gives the records in the
// order shown, each with its DataItem) and ComboBoxDataItem: only the members ObdaDex calls, on top of
// the plain WPF DataGrid.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public class XamDataGrid : DataGrid
    {
        public XamDataGrid()
        {
            RecordManager = new RecordManager(this);
        }

        public RecordManager RecordManager { get; }
    }

    public class RecordManager
    {
        readonly XamDataGrid grid;

        internal RecordManager(XamDataGrid grid)
        {
            this.grid = grid;
        }

        /// <summary>The records in the order the grid shows them, after sorting.</summary>
        public IEnumerable<DataRecord> Sorted => grid.Items.Cast<object>().Select(o => new DataRecord(o)).ToList();
    }

    public class DataRecord
    {
        public DataRecord(object dataItem)
        {
            DataItem = dataItem;
        }

        public object DataItem { get; }
    }
}

namespace Infragistics.Windows.Editors
{
    public class ComboBoxDataItem
    {
        public ComboBoxDataItem(object value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        public object Value { get; }
        public string DisplayText { get; }

        public override string ToString() => DisplayText;
    }
}
