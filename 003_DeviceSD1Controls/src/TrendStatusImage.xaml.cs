/*
 * WPF data control that shows a localized label and tracks one status value, TrendStatus, derived
 * from the device data item it is bound to. Initialize checks the device and the definition, fills
 * and sizes the Text element, makes itself the DataContext and subscribes to the data item's
 * PropertyChanged event. Each DeviceValue change is then matched against a fixed set of item
 * names. A value that parses as a boolean maps true to a failure, alarm, initial, inhibit or
 * maintenance status and false to IsNormal. Dispose clears the text binding, unregisters the named
 * elements and detaches the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using uDPI.View;

namespace DeviceSD1.Controls
{
	/// <summary>
	/// Interaction logic for TrendStatusImage.xaml
	/// </summary>
    public partial class TrendStatusImage : DataControl
	{
        /// <summary>
        /// Backing field for TrendStatus; in this class it is written only through the property, so
        /// every change raises PropertyChanged.
        /// </summary>
        private TrendStatus _TrendStatus;

        /// <summary>
        /// Flag variable for tracking shift key press
        /// </summary>
        private bool IsShiftKey { get; set; }

        /// <summary>
        /// Gets or sets property for Trend Status
        /// </summary>
        public TrendStatus TrendStatus
        {
            get
            {
                return _TrendStatus;
            }

            set
            {
                _TrendStatus = value;
                // Notification is raised after the value is stored, and also when the new status
                // equals the old one.
                OnPropertyChanged("TrendStatus");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrendStatusImage"/> class.
        /// </summary>
        public TrendStatusImage()
        {
            // Builds the XAML-defined elements, including the named Text and TextGrid elements
            // that Initialize and Dispose use.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            // Base setup runs before any check, so an early return below still leaves the base
            // initialization in place.
            base.Initialize();

            // If any of these is missing, the control logs and returns. The text is then never
            // filled and no PropertyChanged handler is attached, so the status never updates. The
            // package must exist even though nothing below reads it.
            if (Device == null || Device.Package == null || Definition == null || Definition.Label == null)
            {
                Logger.Error("TrendStatusImage :: Initialize : Failed to initialize. Device or Definition is Null");
                return;
            }

            // Label is treated as a resource key, and the shown text comes from the device's
            // resource provider.
            Text.Text = Device.ResourceProvider.GetString(Definition.Label);

            // Centers the text only when the definition names no alignment.
            SetTextAlignment();

            SetDefinitionType();

            // -1 means no width was configured, so the XAML size stays. Any other value, including
            // 0, is applied directly.
            if (Definition.Width != -1)
            {
                Text.Width = Definition.Width;
            }

            // Same rule as width: only -1 leaves the existing height in place.
            if (Definition.Height != -1)
            {
                Text.Height = Definition.Height;
            }

            SetMargin(Definition);

            ApplyControlState();

            // Makes this instance the source for its own bindings, so they can reach TrendStatus
            // and its change notifications.
            DataContext = this;
            // Without a data item no handler is attached, and TrendStatus keeps its default value.
            if (DataItem != null)
            {
                DataItem.PropertyChanged += new PropertyChangedEventHandler(OnStatusDataItemPropertyChanged);
            }

            Text.IsTabStop = true;
        }

        /// <summary>
        /// Handles PropertyChanged event of DataItem object
        /// </summary>
        /// <param name="sender">An instance of object represents source of event.</param>
        /// <param name="e">Provides data for PropertyChanged event</param>
        private void OnStatusDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DeviceValue changes are handled. Item names are compared exactly and
            // case-sensitively, and a name matching none of the blocks leaves the status
            // unchanged.
            if (e.PropertyName == "DeviceValue")
            {
                #region Sensor and Device Abnormalities
                // Device-fault items work like this. A value whose text is "True" sets
                // IsFailureError and "False" sets IsNormal. A null value, or text such as "1" that
                // Boolean.TryParse rejects, leaves the status untouched.
                if (DataItem.Name.Equals("rom_error")) // Rom Error
                {
                    bool romStatus = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out romStatus))
                    {
                        if (romStatus)
                        {
                            TrendStatus = TrendStatus.IsFailureError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }
                    }

                }

                // EEPROM fault item, with the same true-to-failure, false-to-normal mapping.
                if (DataItem.Name.Equals("eeprom_error")) // eeprom
                {
                    bool eepromStatus = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out eepromStatus))
                    {
                        if (eepromStatus)
                        {
                            TrendStatus = TrendStatus.IsFailureError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }
                    }

                }

                // RAM fault item, mapped the same way as the ROM item.
                if (DataItem.Name.Equals("ram_error")) // ram
                {
                    bool ramStatus = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out ramStatus))
                    {
                        if (ramStatus)
                        {
                            TrendStatus = TrendStatus.IsFailureError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }

                    }
                }

                // Sensor abnormality item, also mapped true to IsFailureError.
                if (DataItem.Name.Equals("sensor_abnormalities")) // sensor 
                {
                    bool sensorStatus = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out sensorStatus))
                    {
                        if (sensorStatus)
                        {
                            TrendStatus = TrendStatus.IsFailureError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }
                    }

                }
                #endregion Sensor and Device Abnormalities

                #region Gas Abnormalities
                // Gas items map true to IsAlarmError instead of a failure status; false still
                // resets to IsNormal.
                if (DataItem.Name.Equals("full_scale_over")) // full scale alarm
                {
                    bool alarmStaus = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out alarmStaus))
                    {
                        if (alarmStaus)
                        {
                            TrendStatus = TrendStatus.IsAlarmError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }

                    }
                }

                // Gas alarm item, with the same alarm mapping as the full-scale item.
                if (DataItem.Name.Equals("gas_alarm")) // gas alarm
                {
                    bool gasalarm = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out gasalarm))
                    {
                        if (gasalarm)
                        {
                            TrendStatus = TrendStatus.IsAlarmError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }
                    }
                }
                #endregion Gas Abnormalities

                #region Device Settings
                // A true initial_clear value gives IsInitialError; false returns to IsNormal.
                if (DataItem.Name.Equals("initial_clear")) // intial clear
                {
                    bool initialclear = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out initialclear))
                    {
                        if (initialclear)
                        {
                            TrendStatus = TrendStatus.IsInitialError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }

                    }
                }

                // A true inhibit_setting value gives IsInhabitError; false returns to IsNormal.
                if (DataItem.Name.Equals("inhibit_setting")) // inhing handling
                {
                    bool inhibithandling = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out inhibithandling))
                    {
                        if (inhibithandling)
                        {
                            TrendStatus = TrendStatus.IsInhabitError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }
                    }
                }
                #endregion Device Settings

                #region Maintainence
                // Both maintenance items, alarm test and maintenance mode, map true to
                // IsMaitenanceError.
                if (DataItem.Name.Equals("alarm_test")) // alaram test
                {
                    bool alarmtst = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out alarmtst))
                    {
                        if (alarmtst)
                        {
                            TrendStatus = TrendStatus.IsMaitenanceError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }

                    }
                }

                // The maintenance mode item shares the alarm test mapping, so either item can show
                // the maintenance status.
                if (DataItem.Name.Equals("maintenance_mode")) // maintenance mode
                {
                    bool maintmode = false;
                    if (DataItem.DeviceValue != null && Boolean.TryParse(DataItem.DeviceValue.ToString(), out maintmode))
                    {
                        if (maintmode)
                        {
                            TrendStatus = TrendStatus.IsMaitenanceError;
                        }
                        else
                        {
                            TrendStatus = TrendStatus.IsNormal;
                        }
                    }
                }
                #endregion Maintainence
            }
        }

        /// <summary>
        /// Sets the text alignment.
        /// </summary>
        private void SetTextAlignment()
        {
            // A non-empty alignment in the definition leaves the Text element's alignment as the
            // XAML set it.
            if (string.IsNullOrEmpty(Definition.TextAlignment))
            {
                Text.TextAlignment = TextAlignment.Center;
            }
        }

        /// <summary>
        /// Sets the horizontal alignment.
        /// </summary>
        private void SetHorizontalAlignment()
        {
            // Matches lowercase "left" and "right" only. "Right", null or any other text falls to
            // Left.
            switch (Definition.HorizontalAlignment)
            {
                case "left":
                    Text.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "right":
                    Text.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                default:
                    Text.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
            }
        }

        /// <summary>
        /// Sets the definition type.
        /// </summary>
        private void SetDefinitionType()
        {
            // Uses an is test, so a WaveTextDefinition or a type derived from it switches
            // ControlType to Wave. Other definitions keep the inherited ControlType.
            if (Definition is WaveTextDefinition)
            {
                ControlType = ControlStyle.Wave;
            }
        }

        /// <summary>
        /// Called when [data changed].
        /// </summary>
        private void OnDataChanged()
        {
            // Marks the data item hot, which is the flag Widget.ClearHotItems later resets.
            // Without a data item nothing happens.
            if (DataItem != null)
            {
                DataItem.IsHot = true;
            }
        }

        /// <summary>
        /// Disposes the specified disposable.
        /// </summary>
        /// <param name="disposable">if set to <c>true</c> [disposable].</param>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                // The binding is cleared while Text is still set, because Text is nulled a few
                // lines below.
                BindingOperations.ClearBinding(Text, TextBox.TextProperty);

                // TextGrid being non-null gates the name unregistration. After both elements are
                // nulled, a later Dispose skips this block.
                if (TextGrid != null)
                {
                    this.UnregisterName("Text");
                    this.Text = null;

                    this.UnregisterName("TextGrid");
                    this.TextGrid = null;
                }

                if (DataItem != null)
                {
                    // A new delegate for the same method and target compares equal, so this
                    // removes the handler attached in Initialize.
                    DataItem.PropertyChanged -= new PropertyChangedEventHandler(OnStatusDataItemPropertyChanged);
                }
            }

            // Base disposal runs last, after this control has released its own elements and
            // handler.
            base.Dispose(disposable);
        }

        /// <summary>
        /// Delegate for setting the status visibility.
        /// </summary>
        /// <param name="visibility">visibility</param>
        private delegate void SetStatusVisibilityDelegate(Visibility visibility);
    }
}
