/*
 * Shows a WPF radio button bound to a device data item. Initialize gets or creates that item
 * through the controller and makes it the DataContext. It then applies the definition's label,
 * default state, width, group, margin, visibility, enabled state and feature-set gating, and
 * subscribes to data item and language changes. Checking or unchecking, whether from the button, a
 * click on the text or the image, leads to OnDataChanged. That method pushes the state to the data
 * item and either marks it hot and Dirty with a yellow highlight or resets it to Ready. The public
 * setters re-run themselves on the UI thread and dereference DataItem and Definition, which
 * Initialize sets.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.SystemServices;
using System.Windows.Input;
using uDPI.Localization;
using System.Windows.Media;
using System.Linq;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for RadioButton.xaml
    /// </summary>
    public partial class RadioButton : DataControl
    {
        #region Public methods

        /// <summary>
        /// Control constructor
        /// </summary>
        public RadioButton()
        {
            // InitializeComponent creates the named XAML elements, so it has to run before their
            // events are hooked below.
            InitializeComponent();
            // Both events go to OnDataChanged, so switching within a group runs it for the button
            // that lost the check as well as for the one that gained it.
            radiobutton.Checked += OnChecked;       
            radiobutton.Unchecked += OnUnchecked;
            // The text block is separate from the radio button, so this preview handler lets a
            // click on the label text check the button.
            txtblock.PreviewMouseLeftButtonDown += OnTxtBlockPreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// Backing field for Source; Initialize copies it from the data item.
        /// </summary>
        private System.Windows.Media.ImageSource _Source;

        public System.Windows.Media.ImageSource Source
        {
            get { return _Source; }
            // Raises change notification under the name "Source" so bindings on this control
            // refresh.
            set { _Source = value; OnPropertyChanged("Source"); }
        }

        /// <summary>
        /// Backing value for Enabled; the getter reads only this field, not IsEnabled.
        /// </summary>
        private bool _IsControlEnabled = true;
        /// <summary>
        /// Enable control 
        /// </summary>
        public override bool Enabled
        {
            get { return _IsControlEnabled; }
            set
            {
                // IsEnabled is a dependency property and may only be set on the owning thread, so
                // a call from another thread runs the same steps synchronously through the
                // dispatcher.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        _IsControlEnabled = value;
                        IsEnabled = value;
                        // Only disabling calls SetToolTip; enabling leaves any earlier tooltip in
                        // place.
                        if (!Enabled)
                        {
                            SetToolTip();
                        }
                        return;
                    }));
                }
                else
                {
                    _IsControlEnabled = value;
                    IsEnabled = value;
                    if (!Enabled)
                    {
                        SetToolTip();
                    }
                }

            }
        }

        /// <summary>
        /// Initialize radio button 
        /// </summary>
        public override void Initialize()
        {
            // If Controller or Definition is null, DataItem keeps its previous value, and only a
            // null result stops initialization here.
            if (Controller != null && Definition != null)
            {
                DataItem = Controller.GetOrCreateBindableDataItem(Definition.DataItem) as DataItem;
            }
            if (this.DataItem == null)
            {
                _Log.Error(String.Format("RadioButton:: Initialize : Failed to get Bindable dataItem for Definition {0}. DataItem is Null", Definition), LogType.FileOnly);
                return;
            }
            // DataContext is set before the next check, so XAML bindings see the item even if that
            // check returns early.
            this.DataContext = DataItem;
            if (Definition == null || Device.ResourceProvider == null)
            {
                _Log.Error(String.Format("RadioButton:: Initialize : Failed to initialize for Definition {0}. Definition is Null", Definition), LogType.FileOnly);
                return;
            }
            // Status stays Initialized while the control is configured and becomes Ready only at
            // the end, so any early return leaves it Initialized.
            DataItem.Status = IOStatus.Initialized; 
            Source = DataItem.Source;
            // SetProperties fills the text block and image and may rewrite Definition.Visible from
            // the feature set, so it must run before the Visible checks below; it returns
            // Definition cast to RadioButtonDefinition.
            RadioButtonDefinition radiobuttonDefinition = SetProperties();
            radiobutton.Name = Definition.Name;
            // An empty Label keeps whatever content the button already has; otherwise the label
            // key is resolved through the resource provider.
            radiobutton.Content = (!string.IsNullOrEmpty(Definition.Label)) ? Device.ResourceProvider.GetString(Definition.Label) : radiobutton.Content;
            // IsDefault only ever forces the button on. If it was unchecked, this raises Checked,
            // which runs OnDataChanged in the middle of Initialize.
            radiobutton.IsChecked = (Definition.IsDefault) ? true : radiobutton.IsChecked;
            // A Width of -1 keeps the current width.
            this.Width = (Definition.Width != -1) ? Definition.Width : this.Width;
            radiobutton.GroupName = radiobuttonDefinition.GroupName;
            // The margin is a comma-separated string, parsed by SetMargin.
            if (!string.IsNullOrEmpty(radiobuttonDefinition.Margin))
            {
                this.Margin = SetMargin(radiobuttonDefinition);
            }
            if (Device == null)
            {
                _Log.Error(string.Format("RadioButton :: Initialize : Failed to Initialize for definition {0}. Device is Null", Definition), LogType.FileOnly);
                return;
            }
            if (Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error(string.Format("RadioButton :: Initialize : Failed to Initialize for definition {0}. Controller or ResourceProvider is Null", Definition), LogType.FileOnly);
                return;
            }
            // Help and label text come from this control's definition when it has both Description
            // and Label, otherwise from the data item's definition when that has both; if neither
            // has both, nothing is shown.
            if (Definition != null && !string.IsNullOrEmpty(Definition.Description) && !string.IsNullOrEmpty(Definition.Label))
            {
                Controller.ShowControlHelp(Controller.ResourceProvider.GetString(Definition.Description));
                Controller.ShowControlLabel(Controller.ResourceProvider.GetString(Definition.Label));
            }
            else if (DataItem.Definition != null && !string.IsNullOrEmpty(DataItem.Definition.Description) && !string.IsNullOrEmpty(DataItem.Definition.Label))
            {
                Controller.ShowControlHelp(Controller.ResourceProvider.GetString(DataItem.Definition.Description));
                Controller.ShowControlLabel(Controller.ResourceProvider.GetString(DataItem.Definition.Label));
            }
            // From here on, writes to DataItem.Value are mirrored into DataItem.Checked.
            DataItem.PropertyChanged += OnDataItemPropertyChanged;
            // This only hides the control; inside the block both ternaries always yield Collapsed,
            // and a visible definition keeps the existing visibility.
            if (!Definition.Visible)
            {
                radiobutton.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
                StatusImage.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
            // A collapsed, empty tooltip serves as the placeholder when no tooltip key is defined,
            // so hovering shows nothing.
            ToolTip tooltip = new ToolTip();
            tooltip.Visibility = System.Windows.Visibility.Collapsed;
            // An enabled definition shows the status image. A disabled one greys the text block
            // with a fixed brush and sets this control's tooltip to the localized key or the
            // placeholder.
            if (Definition.Enabled)
            {
                this.IsEnabled = Definition.Enabled;
                radiobutton.IsEnabled = Definition.Enabled;
                txtblock.IsEnabled = Definition.Enabled;
                this.IsEnabled = Definition.Enabled;
                StatusImage.Visibility = Definition.Enabled ? Visibility.Visible : Visibility.Hidden;
                
            }
            else
            {
                txtblock.IsEnabled = false;
                txtblock.Foreground = new BrushConverter().ConvertFromString("#525252") as SolidColorBrush; 
                if (radiobuttonDefinition != null && radiobuttonDefinition.ToolTip != null && !string.IsNullOrEmpty(radiobuttonDefinition.ToolTip))
                {
                    ToolTip = Device.ResourceProvider.GetString(radiobuttonDefinition.ToolTip);
                }
                else
                {
                    ToolTip = tooltip;
                }
            }
            // Feature-set gating runs after the Enabled branch, so a non-matching feature set
            // disables the control even when the definition is enabled; the status image still
            // follows Definition.Enabled, not the match.
            if (!string.IsNullOrEmpty(Definition.IncludeIf))
            {
                if (!Device.IsFeatureSetMatch(Definition.IncludeIf))
                {
                    IsEnabled = false;
                    radiobutton.IsEnabled = false;
                    txtblock.IsEnabled = false;
                    StatusImage.Visibility = Definition.Enabled ? Visibility.Visible : Visibility.Hidden;
                    if (radiobuttonDefinition != null && radiobuttonDefinition.ToolTip != null && !string.IsNullOrEmpty(radiobuttonDefinition.ToolTip))
                    {
                        ToolTip = Device.ResourceProvider.GetString(radiobuttonDefinition.ToolTip);
                    }
                    else
                    {
                        ToolTip = tooltip;
                    }
                }
            }
            // Language subscription comes last and is removed again in Dispose.
            DataItem.Status = IOStatus.Ready;
            Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Applies label text, text visibility, the feature-set Visible flag and the image. Visible
        /// may change between the two text visibility assignments. Example: a non-image definition
        /// with Visible true and an unmatched IncludeIf is first shown at 191, then Visible becomes
        /// false at 197, and 211 collapses it.
        /// </summary>
        private RadioButtonDefinition SetProperties()
        {
            RadioButtonDefinition radiobuttonDefinition = Definition as RadioButtonDefinition;
            // Image radio buttons skip this block, but the Label block further down still sets
            // their text when a label exists.
            if(Definition == null || !Definition.IsImageRadioButton)
            {
                if (Device != null && Definition != null)
                {
                    txtblock.Text = Device.ResourceProvider.GetString(Definition.Label);
                }
                txtblock.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
            // This mutates the shared definition; with Device null the else branch sets Visible to
            // true.
            if (!string.IsNullOrEmpty(Definition.IncludeIf))
            {
                if (Device != null && !Device.IsFeatureSetMatch(Definition.IncludeIf))
                {
                    Definition.Visible = false;
                }
                else
                {
                    Definition.Visible = true;
                }
            }
            if (string.IsNullOrEmpty(Definition.Label))
            {
                txtblock.Visibility = Visibility.Collapsed;
            }
            else if (Device != null && Device.ResourceProvider != null)
            {
                txtblock.Text = Device.ResourceProvider.GetString(Definition.Label);
                txtblock.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
            // The image is shown only when ImageSource is set, and is resolved through
            // GetImageSource.
            if (radiobuttonDefinition != null && !string.IsNullOrEmpty(radiobuttonDefinition.ImageSource))
            {
                image.Visibility = Visibility.Visible;
                image.Source = GetImageSource(radiobuttonDefinition.ImageSource);
            }
            else
            {
                image.Visibility = Visibility.Collapsed;
            }
            return radiobuttonDefinition;
        }
        /// <summary>
        /// Parses "left,top,right,bottom". Fewer than four entries gives a zero Thickness, and
        /// extra entries are ignored. An unparsable entry is logged and becomes 0 because TryParse
        /// outputs 0 on failure. Empty entries are dropped, so "5,,0,5,10" parses as 5,0,5,10.
        /// Parsing uses the current culture.
        /// </summary>
        private Thickness SetMargin(ControlDefinition ctrlDefinition)
        {
            double left, top, right, bottom = 0;

            var margin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margin.Count() < 4)
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid", ctrlDefinition.Name), LogType.FileOnly);
                return new Thickness();
            }

            if (!double.TryParse(margin[0].ToString(), out left))
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data {1} is invalid", ctrlDefinition.Name, margin[0]), LogType.FileOnly);
            }

            if (!double.TryParse(margin[1].ToString(), out top))
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data {1} is invalid", ctrlDefinition.Name, margin[1]), LogType.FileOnly);
            }

            if (!double.TryParse(margin[2].ToString(), out right))
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data {1} is invalid", ctrlDefinition.Name, margin[2]), LogType.FileOnly);
            }

            if (!double.TryParse(margin[3].ToString(), out bottom))
            {
                _Log.Debug(string.Format("RadioButton::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data {1} is invalid", ctrlDefinition.Name, margin[3]), LogType.FileOnly);
            }

            return new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// SetText method 
        /// </summary>
        /// <param name="value">Text</param>
        public void SetText(string value)
        {
            // If called off the UI thread, the method re-enters itself through the dispatcher; the
            // other public setters below follow the same pattern.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => { SetText(value); }));
            }
            else
            {
                txtblock.Text = value;
            }
        }
        /// <summary>
        /// SetRadioButtonChecked
        /// </summary>
        /// <param name="value">IsChecked</param>
        public void SetRadioButtonChecked(bool value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => { SetRadioButtonChecked(value); }));
            }
            else
            {
                // Changing IsChecked raises Checked or Unchecked, which already runs
                // OnDataChanged. For true it is also called directly, so it runs even when the
                // button was already checked and no event fires, and runs twice when the state did
                // change.
                radiobutton.IsChecked = value;
                DataItem.Checked = value;
                DataItem.Value = value;
                if (value == true)
                {
                    OnDataChanged();
                }
                
            }
        }
        /// <summary>
        /// SetDataChecked
        /// </summary>
        /// <param name="value">IsChecked</param>
        public void SetDataItemChecked(bool value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => { SetDataItemChecked(value); }));
            }
            else
            {
                // IsDefault is updated before the button is checked, so the Checked event that
                // follows finds a checked default and takes OnDataChanged's non-dirty path. The
                // item ends Ready with no highlight.
                if (value == true)
                {
                    Definition.IsDefault = true;
                    OnDataChanged();
                }
                else
                {
                    Definition.IsDefault = false;
                }
                radiobutton.IsChecked = value;
                DataItem.Checked = value;
                DataItem.Value = value;
               
               
            }
        }

        public void RadioButtonChecked(bool value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => { RadioButtonChecked(value); }));
            }
            else
            {
                // This works like SetDataItemChecked without the direct OnDataChanged call. The
                // event from the IsChecked change still runs it, and because IsDefault matches the
                // new state, the item ends Ready.
                if (value == true)
                {
                    Definition.IsDefault = true;
                    radiobutton.IsChecked = true;
                }
                else
                {
                    Definition.IsDefault = false;
                    radiobutton.IsChecked = false;
                }
                DataItem.Checked = value;
                DataItem.Value = value;
            }
        }

        /// <summary>
        /// IsChecked
        /// </summary>
        /// <returns>Tells whether is checked or not</returns>
        public bool IsChecked()
        {
            if (!Dispatcher.CheckAccess())
            {
                // Invoke with a Func returns the value read on the UI thread back to the caller.
                return Dispatcher.Invoke(() => IsChecked());
            }
            else
            {
                // Value is read from the nullable IsChecked, which assumes the button is in a
                // definite checked or unchecked state.
                return radiobutton.IsChecked.Value; 
            }
        }
        /// <summary>
        /// SetDataEnabled
        /// </summary>
        /// <param name="value">IsEnabled</param>
        public void SetDataItemEnabled(bool value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => { SetDataItemEnabled(value); }));
            }
            else
            {
                radiobutton.IsEnabled = value;
                DataItem.Enabled = value;
                txtblock.IsEnabled = value;
                // The text is grey #525252 when disabled and black when enabled, the same grey
                // Initialize uses for disabled definitions.
                txtblock.Foreground = (!value) ? new BrushConverter().ConvertFromString("#525252") as SolidColorBrush : new BrushConverter().ConvertFromString("#000000") as SolidColorBrush; 
                // Hidden keeps the status image's layout space, unlike Collapsed.
                StatusImage.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// SetBackgroundEmpty
        /// </summary>
        public void SetBackgroundempty()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => { SetBackgroundempty(); }));
            }
            else
            {
                // Clears the yellow highlight set by OnDataChanged and sets Ready, but leaves
                // IsHot unchanged.
                txtblock.Background = null;
                DataItem.Status = IOStatus.Ready;
            }
        }
        /// <summary>
        /// SetToolTip
        /// </summary>
        private void SetToolTip()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => { SetToolTip(); }));
            }
            else
            {
                // The tooltip is set on the inner radio button only when the definition is a
                // RadioButtonDefinition with a non-empty ToolTip key; the text shown is resolved
                // from the Description key.
                if (Definition != null)
                {
                    RadioButtonDefinition radiobuttonDefinition = Definition as RadioButtonDefinition;
                    if (radiobuttonDefinition != null && radiobuttonDefinition.ToolTip != null && !string.IsNullOrEmpty(radiobuttonDefinition.ToolTip.ToString()))
                    {
                        radiobutton.ToolTip = Device.ResourceProvider.GetString(radiobuttonDefinition.Description);
                    }
                }
            }
        }

        #endregion
        #region Private methodss

        /// <summary>
        /// Button content is re-resolved only when Label is non-empty; the text block and this
        /// control's tooltip are always re-resolved from their keys.
        /// </summary>
        private void OnLanguageChanged(string culture)
        {
            if (Device != null && Device.ResourceProvider != null && Definition != null)
            {
                radiobutton.Content = (!string.IsNullOrEmpty(Definition.Label)) ? Device.ResourceProvider.GetString(Definition.Label) : radiobutton.Content;
                txtblock.Text = Device.ResourceProvider.GetString(Definition.Label);
                ToolTip = Device.ResourceProvider.GetString(Definition.ToolTip);
            }
        }

        /// <summary>
        /// DataItem property changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event args</param>
        protected override void OnDataItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Value changes with a non-null value are mirrored. Convert.ToBoolean maps, for
            // example, 1 or "True" to true and 0 or "False" to false.
            if (e.PropertyName == "Value" && (DataItem != null && DataItem.Value != null))
            {
                if (!Dispatcher.CheckAccess())
                {
                    // The return stops the off-thread call once the UI-thread pass has run.
                    Dispatcher.Invoke(new Action(() => { OnDataItemPropertyChanged(sender, e); }));
                    return;
                }
                else
                {
                    DataItem.Checked = Convert.ToBoolean(DataItem.Value);
                }
            }
        }

        /// <summary>
        /// On data changed 
        /// </summary>
        private void OnDataChanged()
        {
            // The hot path applies only when AutoWrite is off and the button is checked but is not
            // the definition's default. It marks IsHot, adds a yellow text background, sets Dirty
            // when enabled (otherwise hides the status image), pushes the value and returns.
            // Example: with AutoWrite false and IsDefault false, a user click gives Dirty and
            // yellow, while the sibling that lost the check goes to Ready. Every other case pushes
            // the value and clears hot, highlight and status to Ready.
            if (DataItem != null)
            {
                RadioButtonDefinition radioDefinition = Definition as RadioButtonDefinition;
                if (radioDefinition != null && !radioDefinition.AutoWrite)
                {
                    if (Convert.ToBoolean(radiobutton.IsChecked) == true && !Definition.IsDefault)
                    {
                        DataItem.IsHot = true;
                        txtblock.Background = new SolidColorBrush(Colors.Yellow);
                        if (Definition.Enabled)
                        {
                            DataItem.Status = IOStatus.Dirty;
                        }
                        else
                        {
                            StatusImage.Visibility = System.Windows.Visibility.Hidden;
                        }
                        DataItem.SetUserValue(radiobutton.IsChecked.Value);
                        DataItem.Checked = radiobutton.IsChecked.Value;
                        return;
                    }
                }
                DataItem.SetUserValue(radiobutton.IsChecked.Value);
                DataItem.Checked = radiobutton.IsChecked.Value;
                DataItem.IsHot = false;
                txtblock.Background = null;
                DataItem.Status = IOStatus.Ready;
            }
        }

        /// <summary>
        /// Image mouse up event.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event args</param>
       private void ImageMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Checking through SetRadioButtonChecked makes OnDataChanged run even when the button
            // was already checked.
            SetRadioButtonChecked(true);
        }

        /// <summary>
        /// The handlers are removed before radiobutton is set to null, because unsubscribing
        /// dereferences it. StatusImage and radiobutton are then taken out of the panel, their
        /// names unregistered and the fields cleared, and the base dispose runs last.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                radiobutton.Checked -= OnChecked;
                radiobutton.Unchecked -= OnUnchecked;
                txtblock.PreviewMouseLeftButtonDown -= OnTxtBlockPreviewMouseLeftButtonDown;
                if (Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                if (stkPanelRadioButton != null)
                {
                    stkPanelRadioButton.Children.Remove(StatusImage);
                    this.UnregisterName("StatusImage");
                    StatusImage = null;

                    stkPanelRadioButton.Children.Remove(radiobutton);
                    this.UnregisterName("radiobutton");
                    radiobutton = null;

                    this.UnregisterName("stkPanelRadioButton");
                    stkPanelRadioButton = null;
                }
            }
            base.Dispose(disposable);
        }
        private void OnTxtBlockPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Setting IsChecked raises Checked and therefore OnDataChanged; nothing happens while
            // the button is disabled.
            if (radiobutton.IsEnabled)
            {
                radiobutton.IsChecked = true;
            }
        }

        /// <summary>
        /// Unchecking also runs OnDataChanged, which takes its Ready path because the button is no
        /// longer checked.
        /// </summary>
        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            OnDataChanged();
        }

        private void OnChecked(object sender, RoutedEventArgs e)
        {
            OnDataChanged();
        }
        #endregion
    }
}
