// Stand-in for the uDPI framework's data items (uDPI.Data): the item contract the controls bind to,
// item collections, enumerations and their items, and the item events. Written from how the controls
// library calls them.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using uDPI.Common;
using uDPI.Core;
using uDPI.DataTypes;
using uDPI.Log;

namespace uDPI.Data
{
    public delegate void DataItemValueChangedEventDelegate(object sender, DataItemEventArgs e);

    public class DataItemEventArgs : EventArgs
    {
        public delegate void DataItemReadEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemHiddenEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemVisibleEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemEnabledEventDelegate(object sender, DataItemEventArgs e);
        public delegate void DataItemDisabledEventDelegate(object sender, DataItemEventArgs e);

        public DataItemEventArgs(IDataItem dataItem) { DataItem = dataItem; }
        public IDataItem DataItem { get; }
    }

    /// <summary>A device or application variable as a widget shows and edits it.</summary>
    public interface IDataItem
    {
        string Name { get; }
        VariableDefinition Definition { get; }
        bool IsHot { get; set; }
        bool IsInvalidData { get; set; }
        bool IsDeviceItem { get; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
        object Value { get; set; }
        object UserValue { get; set; }
        object DeviceValue { get; set; }
        object OldValue { get; set; }
        string ValidationError { get; set; }
        event DataItemValueChangedEventDelegate UserChangedDataItem;
        event DataItemValueChangedEventDelegate DeviceValueChanged;
        void SetValue(object value);
        void SetUserValue(object value);
        void SetFormatedValue(object userValue);
        void SetDeviceValue(ReadResult readResult);
        void UpdateRelatedItem(ReadResult valueResult);
        DpiList<ReadSpecifier> GetRelatedDataItems();
        ReadSpecifier GetItemToRead();
        WriteSpecifier GetWritableValue();
    }

    /// <summary>Data items by name; disposing it disposes its items.</summary>
    public class DataItemCollection : KeyedCollection<string, IDataItem>, IDisposable
    {
        protected override string GetKeyForItem(IDataItem item)
        {
            return item.Name;
        }

        public void Dispose()
        {
            foreach (var item in this.ToList())
                (item as IDisposable)?.Dispose();
            Clear();
        }
    }

    /// <summary>One item of an enumeration: its name, value and display text.</summary>
    public class EnumItem : DPIBase
    {
        private bool _Visible = true;

        public EnumItem(string name, object value, ILogger log) : this(name, value, name, log) { }

        public EnumItem(string name, object value, string text, ILogger log) : base(log)
        {
            Name = name;
            Value = value;
            Text = text;
        }

        public string Name { get; }
        public object Value { get; }
        public string Text { get; }
        public EnumItemDefinition EnumItemDefinition { get; set; }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                OnPropertyChanged("Visible");
            }
        }
    }

    /// <summary>The items of an enumerated data item.</summary>
    public class Enumeration : ObservableCollection<EnumItem>, IDisposable
    {
        public EnumItem GetEnumItem(string name)
        {
            return this.FirstOrDefault(item => item.Name == name);
        }

        public void Dispose()
        {
            foreach (var item in this)
                item.Dispose();
            Clear();
        }
    }
}
