/*
 * Bindable menu entry in which each notifying property stores the new value and then raises
 * PropertyChanged with the property's name, so a bound view refreshes whenever code assigns it.
 * Entries nest through Children, which the constructor starts as an empty list, so it is not null
 * unless someone assigns null. IsMenuItem and IsFirstInGroup are plain auto-properties that raise
 * no notification, so a bound view does not see later changes to them. Dispose does no work in
 * this class; the virtual overload is there for subclasses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace DeviceSD1.Controls
{
    //MenuDefinition Data is used to map the data , so that we can provide bindings
    public class MenuDefinitionData : INotifyPropertyChanged, IDisposable
    {
        private string _Name = string.Empty;
        private string _Label = string.Empty;
        private string _CanPrint = string.Empty;
        private string _CommandName = string.Empty;
        private string _LicensedIf = string.Empty;
        private string _IncludeIf = string.Empty;
        private string _LaunchModeIf = string.Empty;
        private string _PrivilegeIf = string.Empty;
        private string _Source = string.Empty;

        private string _SmallIconPath = string.Empty;
        private string _ShortCutKey = string.Empty;
        /// <summary>
        /// ObjectInfo starts as a boxed false rather than null, so a null test on a fresh entry
        /// reports that a value is present.
        /// </summary>
        private object _ObjectInfo = false;
        /// <summary>
        /// Enabled starts as false here, whereas MenuItemDefinition starts its Enabled at true, so
        /// an entry built without copying that value across is disabled.
        /// </summary>
        private bool _Enabled;
        private List<MenuDefinitionData> _Children;
        ICommand _Command;
        bool _Action;
        private ImageSource _ImageSource;
        /// <summary>
        /// IsLauncher starts as true here, the opposite of MenuItemDefinition's default of false.
        /// </summary>
        private bool _IsLauncher = true;
        /// <summary>
        /// Backing delegate for the PropertyChanged event; it is protected, so subclasses can read
        /// or raise it directly.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged = null;

        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // Each setter assigns before it notifies, so a handler that reads the property
                // sees the new value. There is no equality check, so assigning the same value
                // still raises the event.
                OnPropertyChanged("Name");
            }
        }

        public String Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        //This is used for cancel button to become printable.
        public String CanPrint
        {
            get { return _CanPrint; }
            set
            {
                _CanPrint = value;
                OnPropertyChanged("CanPrint");
            }
        }
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public String CommandName
        {
            get { return _CommandName; }
            set
            {
                _CommandName = value;
                OnPropertyChanged("CommandName");
            }
        }

        public String LicensedIf
        {
            get { return _LicensedIf; }
            set
            {
                _LicensedIf = value;
                OnPropertyChanged("LicensedIf");
            }
        }

        public String IncludeIf
        {
            get { return _IncludeIf; }
            set
            {
                _IncludeIf = value;
                OnPropertyChanged("IncludeIf");
            }
        }

        public String LaunchModeIf
        {
            get { return _LaunchModeIf; }
            set
            {
                _LaunchModeIf = value;
                OnPropertyChanged("LaunchModeIf");
            }
        }
        public String PrivilegeIf
        {
            get { return _PrivilegeIf; }
            set
            {
                _PrivilegeIf = value;
                OnPropertyChanged("PrivilegeIf");
            }

        }

        public String Source
        {
            get { return _Source; }
            set
            {
                _Source = value;
                OnPropertyChanged("Source");
            }
        }




        public String SmallIconPath
        {
            get { return _SmallIconPath; }
            set
            {
                _SmallIconPath = value;
                OnPropertyChanged("SmallIconPath");
            }
        }
        public String ShortCutKey
        {
            get { return _ShortCutKey; }
            set
            {
                _ShortCutKey = value;
                OnPropertyChanged("ShortCutKey");
            }

        }
        public List<MenuDefinitionData> Children
        {
            get { return _Children; }
            set
            {
                // Replacing the list raises a Children notification, but adding to or removing
                // from the existing list raises nothing, because List<T> has no change
                // notification.
                _Children = value;
                OnPropertyChanged("Children");
            }
        }

        public ICommand Command
        {
            get { return _Command; }
            set
            {
                _Command = value;
                OnPropertyChanged("Command");
            }
        }
        //Action is used to decide based on the condition when to execute 
        public bool Action
        {
            get { return _Action; }
            set
            {
                _Action = value;
                OnPropertyChanged("Action");
            }
        }

        public object ObjectInfo
        {
            get { return _ObjectInfo; }
            set
            {
                _ObjectInfo = value;
                OnPropertyChanged("ObjectInfo");
            }
        }

        public ImageSource ImageSource
        {
            get { return _ImageSource; }
            set
            {
                _ImageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        public bool IsLauncher
        {
            get { return _IsLauncher; }
            set
            {
                _IsLauncher = value;
                OnPropertyChanged("IsLauncher");
            }
        }

        public bool IsMenuItem { get; set; }

        public List<MenuDefinitionData> SelfList
        {
            get
            {
                // Each read builds a new one-element list containing only this entry. Two reads
                // therefore never return the same list instance, and changes made to one list are
                // not seen through the other.
                return new List<MenuDefinitionData>() { this };
            }
        }
        
        public bool IsFirstInGroup { get; set; }

        /// <summary>
        /// The constructor clears IsMenuItem and creates the empty child list directly. No
        /// notification fires here because no handler can be attached yet.
        /// </summary>
        public MenuDefinitionData()
        {
            IsMenuItem = false;
            _Children = new List<MenuDefinitionData>();
        }

        /// <summary>
        /// The explicit add and remove accessors combine handlers into _PropertyChanged, which is
        /// the delegate that OnPropertyChanged reads.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                this._PropertyChanged += value;
            }
            remove
            {
                this._PropertyChanged -= value;
            }
        }

        protected void OnPropertyChanged(string info)
        {
            // The null check skips raising the event when no handler is attached; calling Invoke
            // on a null delegate would throw NullReferenceException.
            if (_PropertyChanged != null)
                _PropertyChanged.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Follows the standard dispose pattern: it calls the virtual overload with true and then
        /// suppresses finalization. The overload below is empty, so disposing releases nothing in
        /// this class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

        }
    }
}
