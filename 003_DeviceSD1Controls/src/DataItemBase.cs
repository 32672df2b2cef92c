/*
 * Base state of a configured device variable shown in a WPF view. It keeps the definition, the
 * device, the resource provider, the user and device values, and the flags that drive the status
 * display. Setting the hot, invalid or dynamic flag recomputes Status. Setting Status picks an
 * icon from the device package and a localized tooltip, and exposes them through Source and
 * StatusToolTip. User changes, device changes and completed reads are announced through three
 * events whose raise helpers are called by derived classes. The constructor subscribes to the
 * provider's language change, and Dispose removes that subscription before dropping its
 * references.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Localization;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    public abstract class DataItemBase : uDPI.Core.DPIBase
    {
        #region Protected Variables
        /// <summary>
        /// Status shown for the item. It starts as Normal, which maps to no icon.
        /// </summary>
        private IOStatus _Status = IOStatus.Normal;
        protected IClientDevice _Device;
        private string _StatusToolTip=string.Empty;
        protected bool _IsVisible=true;
        protected bool _IsEnabled=true;
        /// <summary>
        /// Read and toggled by derived classes; its default is false.
        /// </summary>
        protected bool _TextChangeNotify;
        protected DateTime _SourceTimeStamp;
        protected IResourceProvider _ResourceProvider;
        protected VariableDefinition _Definition;
        /// <summary>
        /// _DeviceValue holds the value last accepted from the device and _UserValue holds the
        /// value shown and edited. The hot flag records whether the two differ.
        /// </summary>
        protected object _DeviceValue;
        protected object _UserValue;
        protected bool _IsChecked;
        /// <summary>
        /// These three flags together choose the status. Each setter recomputes Status by its own
        /// rules, so the last flag set decides the result.
        /// </summary>
        protected bool _IsHot;
        protected bool _IsInvalidData;
        protected bool _IsDynamicData;
        private string _Label = string.Empty;
        #endregion

        #region Public Properties
        protected IResourceProvider ResourceProvider
        {
          get { return _ResourceProvider; }
        }
         /// <summary>
        /// gets the definition of the item
        /// </summary>
        public VariableDefinition Definition
        {
            get { return _Definition; }
        }

        public bool IsDeviceItem
        {
            get
            {
                // Without a definition, an item counts as a device item.
                if (_Definition == null)
                {
                    return true;
                }
                // Returns true for any Source other than "Application", so a missing or unknown
                // source also counts as a device item.
                if ((_Definition.Source == "Device") || (_Definition.Source != "Application"))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsStaticItem
        {
            get
            {
                // Only the exact text "Static" matches. The definition must be set, because it is
                // dereferenced directly.
                if (this._Definition.StorageType == "Static")
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// gets or sets the device value
        /// </summary>
        public object DeviceValue
        {
            get
            {
                return _DeviceValue;
            }
            set
            {
                // A change notification is raised on every set, even when the value is equal.
                _DeviceValue = value;
                OnPropertyChanged("DeviceValue");
            }
        }

        public object Value
        {
            get
            {
                return _UserValue;
            }
            set
            {
                // Routed through the virtual SetValue so that derived classes can filter the value
                // or add notifications; the base only stores it.
                SetValue(value);
            }
        }


        public bool Checked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                _IsChecked = value;
                OnPropertyChanged("Checked");
            }
        }

        public IOStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // The notification is raised before the icon and tooltip are rebuilt. SetStatus
                // runs on every set, even when the status is unchanged.
                _Status = value;
                OnPropertyChanged("Status");
                // update IO status
                SetStatus(_Status);
            }
        }



        public string StatusToolTip
        {
            get
            { return _StatusToolTip; }
            set
            {
                _StatusToolTip = value;
                OnPropertyChanged("StatusToolTip");
            }
        }
        /// <summary>
        /// Gets or sets if data item have hot value
        /// </summary>
        public bool IsHot
        {
            get
            {
                return _IsHot;
            }
            set
            {
                _IsHot = value;
                OnPropertyChanged("IsHot");
                // When hot: Invalid if the data is invalid, otherwise Valid. When not hot: Dynamic
                // if the data is dynamic, otherwise Normal.
                if (value == true)
                {
                    if (_IsInvalidData == true)
                    {
                        Status = IOStatus.Invalid;
                    }
                    else
                    {
                        Status = IOStatus.Valid;
                    }
                }
                else
                {
                    if (_IsDynamicData == true)
                    {
                        Status = IOStatus.Dynamic;
                    }
                    else
                    {
                        Status = IOStatus.Normal;
                    }

                }
            }
        }

        public bool IsInvalidData
        {
            get
            {
                return _IsInvalidData;
            }
            set
            {
                _IsInvalidData = value;
                OnPropertyChanged("IsInvalidData");
                // Invalid always wins. Clearing it falls back to Valid for a hot item and Normal
                // otherwise, without regard to the dynamic flag.
                if (value == true)
                {
                    Status = IOStatus.Invalid;
                    return;
                }
                if (_IsHot == true)
                {
                    Status = IOStatus.Valid;
                }
                else
                {
                    Status = IOStatus.Normal;
                }
            }
        }

        /// <summary>
        /// Gets or sets if the item is dynamic
        /// </summary>
        public bool IsDynamicData
        {
            get
            {
                return _IsDynamicData;
            }
            set
            {
                _IsDynamicData = value;
                OnPropertyChanged("IsDynamicData");
                // Dynamic together with invalid data shows Error; this is the only flag setter
                // here that chooses Error. Clearing the flag gives Normal regardless of the hot
                // and invalid flags.
                if (value == true)
                {
                    if (_IsInvalidData == true)
                    {
                        Status = IOStatus.Error;
                    }
                    else
                    {
                        Status = IOStatus.Dynamic;
                    }
                    return;
                }
                Status = IOStatus.Normal;
            }
        }

        public bool Visible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;
                OnPropertyChanged("Visible");
            }
        }

        public bool Enabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public string Name
        {
            get
            {
                return _Definition.Name;
            }
        }

        public string Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        private ImageSource _Source;
        public ImageSource Source
        {
            get
            {
                return _Source;
            }
            set
            {
                // CurrentDispatcher is the dispatcher of the calling thread, so the assignment and
                // its notification run synchronously on that same thread.
                Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                {
                    _Source = value;
                    OnPropertyChanged("Source");
                }));

            }
        }
        public DateTime SourceTimeStamp
        {
            get
            {
                return _SourceTimeStamp;
            }
        }
        #endregion
        #region Events or Events Associated Fields
        /// <summary>
        /// This event is fired when the user changes the value of the DataItem.
        /// </summary>
        private DataItemValueChangedEventDelegate _UserChangedDataItem;
        public event DataItemValueChangedEventDelegate UserChangedDataItem
        {
            add
            {
                _UserChangedDataItem += value;
            }
            remove
            {
                _UserChangedDataItem -= value;
            }
        }

        /// <summary>
        /// This event is fired when Device value is changed.
        /// </summary>
        private DataItemValueChangedEventDelegate _DeviceValueChanged;
        public event DataItemValueChangedEventDelegate DeviceValueChanged
        {
            add
            {
                _DeviceValueChanged += value;
            }
            remove
            {
                _DeviceValueChanged -= value;
            }
        }

        /// <summary>
        /// This event is fired when a device value has been read.
        /// </summary>
        private DataItemEventArgs.DataItemReadEventDelegate _ReadCompleted;
        public event DataItemEventArgs.DataItemReadEventDelegate ReadCompleted
        {
            add
            {
                _ReadCompleted += value;
            }
            remove
            {
                _ReadCompleted -= value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DataItemBase"/> class.
        /// </summary>
        /// <param name="dataItemDefinition">The data item definition.</param>
        /// <param name="device">The device.</param>
        /// <param name="stringProvider">The string provider.</param>
        /// <param name="logger">The logger.</param>
        public DataItemBase(VariableDefinition dataItemDefinition, IClientDevice device,  IResourceProvider stringProvider, ILogger logger) : base(logger)
        {
            _Log = logger;
            _Definition = dataItemDefinition;
            _Device = device;
            _ResourceProvider = stringProvider;
            // This subscription keeps the provider referring to this item until Dispose removes
            // it. stringProvider must not be null here.
            _ResourceProvider.LanguageChanged += OnCultureChanged;
        }


        #endregion
        #region Fire Events
        /// <summary>
        /// This Methode fires DeviceValueChanged Event to notify GUI that device  value
        /// is changed
        /// </summary>
        protected void OnDeviceValueChanged(object sender, DataItemEventArgs e)
        {
            // Each raise helper ignores its sender argument and passes this item instead. With no
            // subscribers, nothing happens.
            if (_DeviceValueChanged != null)
            {
                _DeviceValueChanged(this, e);
            }
        }

        /// <summary>
        /// This Methode fires ReadCompleted Event to notify GUI that a device value
        /// has been read
        /// </summary>
        protected void OnReadCompleted(object sender, DataItemEventArgs e)
        {
            if (_ReadCompleted != null)
            {
                _ReadCompleted(this, e);
            }
        }

        /// <summary>
        /// This Methode fires UserChangedDataItem Event to notify GUI that user change
        /// value
        /// </summary>
        protected void OnUserValueChanged(object sender, DataItemEventArgs e)
        {
            if (_UserChangedDataItem != null)
            {
                _UserChangedDataItem(this, e);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Empty hook called on each language change; derived classes override it to refresh
        /// localized text.
        /// </summary>
        public virtual void OnCultureChanged(string culture)
        {
        }
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public virtual void SetValue(object value)
        {
            // The base only stores the value; the DataItem override adds null filtering and change
            // notifications.
            _UserValue = value;
        }

        private void SetStatus(IOStatus status)
        {
            // An empty icon name means no image. Normal and any unlisted status fall to the
            // default case and leave it empty.
            string progressIcon = string.Empty;
            string tooltip = string.Empty;

            BitmapImage imageSource;


            switch (status)
            {
                case IOStatus.Error:
                    {
                        progressIcon = "Error.ico";
                        tooltip= ResourceProvider.GetString("res_Error");
                        break;
                    }
                case IOStatus.Valid:
                    {
                        progressIcon = "Edit.ico";
                        tooltip = ResourceProvider.GetString("res_Value_Changed");
                        break;
                    }
                case IOStatus.Insecure:
                    {
                        progressIcon = "onload.ico";
                        tooltip = ResourceProvider.GetString("res_Insecure_Value");
                        break;
                    }
                case IOStatus.Dynamic:
                    {
                        progressIcon = "onread.ico";
                        tooltip = ResourceProvider.GetString("res_Dynamic_Value");
                        break;
                    }
                case IOStatus.Invalid:
                    {
                        progressIcon = "Warning.ico";

                        // For Invalid, the tooltip comes from the first validator child with an
                        // ErrorDescription, which ends the scan. Validators without a description,
                        // and other children, set the generic warning. A later child can overwrite
                        // an earlier warning but not a description already found. An empty child
                        // list leaves the tooltip empty.
                        if ((_Definition != null) && (_Definition.Children != null))
                        {
                            foreach (IConfigurationElement child in _Definition.Children)
                            {
                                if (child != null)
                                {
                                    if (child is ValidatorDefinition)
                                    {
                                        ValidatorDefinition valDefRule = child as ValidatorDefinition;
                                        if ((valDefRule != null) && (string.IsNullOrEmpty(valDefRule.ErrorDescription) == false))
                                        {
                                            tooltip = ResourceProvider.GetString(valDefRule.ErrorDescription);
                                            break;
                                        }
                                        else
                                        {
                                            tooltip = ResourceProvider.GetString("res_Warning");
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        tooltip = ResourceProvider.GetString("res_Warning");
                                    }
                                }

                            }
                        }
                        else
                        {
                            tooltip = ResourceProvider.GetString("res_Warning");
                        }

                        break;
                    }
                default:
                    break;
            }

            imageSource = null;
            // Without a device, a package or an icon name, the image is cleared and the method
            // returns before StatusToolTip is assigned, so the previous tooltip stays.
            if ((_Device == null) || (_Device.Package == null) || (string.IsNullOrEmpty(progressIcon) == true))
            {
                Source = null;
                return;
            }
            // The stream is fetched from the device package by file name and is disposed by the
            // using block.
            using (Stream stream = _Device.Package.GetFileStream(progressIcon))
            {
            if (stream != null)
            {
                imageSource = new BitmapImage();
                imageSource.BeginInit();
                // OnLoad makes EndInit read the whole stream, so the image stays valid after the
                // stream closes. Freeze makes the image read-only and usable from other threads.
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.StreamSource = stream;
                imageSource.EndInit();
                imageSource.Freeze();
                stream.Close();

            }
            else
            {
                // A missing resource still ends with Source set to null and the tooltip updated.
                _Log.Error(string.Format("DataControl::SetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", progressIcon),LogType.FileAndConsole);
                }
            }
            Source = imageSource;
            StatusToolTip = tooltip;
        }

        /// <summary>
        /// Gets the related data items.
        /// </summary>
        /// <returns></returns>
        public virtual DpiList<ReadSpecifier> GetRelatedDataItems()
        {
            DpiList<ReadSpecifier> itemsToRead = new DpiList<ReadSpecifier>();

            // A missing RelatedItems element, or a group without children, gives an empty list
            // rather than null.
            if (this.Definition.ContainsElement("RelatedItems") == false)
            {
                return itemsToRead;
            }
            GroupDefinition groupDefinition = this.Definition.GetElement("RelatedItems") as GroupDefinition;
            if ((groupDefinition == null) || (groupDefinition.Children == null))
            {
                return itemsToRead;
            }
            // The foreach casts each child to GroupItemDefinition, so every child of the group
            // must be one. Each child yields a read request by its Name.
            foreach (GroupItemDefinition child in groupDefinition.Children)
            {

                ReadSpecifier readSpecifier = new ReadSpecifier(child.Name);
                itemsToRead.Add(readSpecifier);
            }
            return itemsToRead;
        }

        /// <summary>
        /// Updates the related item.
        /// </summary>
        /// <param name="valueResult">The value result.</param>
        public virtual void UpdateRelatedItem(ReadResult valueResult)
        {
        }
        #endregion
        #region Dispose Methods
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when called from Dispose. The language event is detached
            // first so the provider no longer reaches this item, then the references are dropped.
            // The base Dispose runs in both cases.
            if (disposing == true)
            {
                if(_ResourceProvider!=null)
                {
                 _ResourceProvider.LanguageChanged -= OnCultureChanged;  
                }
                _ResourceProvider = null;
                _Source = null;
                _Device = null;
                _Definition = null;
            }
            base.Dispose(disposing);
        }
        #endregion


    }

}
