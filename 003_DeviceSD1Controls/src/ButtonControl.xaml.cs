/*
 * A WPF control that builds a button from a configuration definition, sizes and places it, labels
 * it from localized resources and runs a controller action when clicked. Initialize checks its
 * inputs, then sets the tooltip, margin, size, alignment, enabled and visible state and label, and
 * wires the Click handler and a language-change subscription. A language change reruns the label
 * and tooltip lookups so the text follows the current culture. Dispose removes both handlers and
 * clears Controller and Definition before handing off to the base Dispose.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using uDPI.Common;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for ButtonControl.xaml
    /// </summary>
    public partial class ButtonControl : DataControl
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ButtonControl()
        {
            InitializeComponent();
        }
        #endregion

        #region IDynamicControl Implementation

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            // Controller.ResourceProvider is checked here because SetTooltip and ApplyLabels call
            // GetString on it, and SetTooltip does not check it itself.
            if (Definition == null || Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error("ButtonControl:: Initialize : Failed to Initialize. Definition OR Controller is Null");
                return;
            }

            // The 'as' cast gives null for a definition of another type instead of throwing, so a
            // mismatched definition is only logged and the control stays uninitialized.
            ButtonDefinition objButtonCtrlDefinition = Definition as ButtonDefinition;
            if (objButtonCtrlDefinition == null)
            {
                _Log.Error("ButtonControl:: Initialize : Failed to typecast Control definition " + Definition + " to Button definition. Button Definition is Null");
                return;
            }

            SetTooltip();

            SetMargin(objButtonCtrlDefinition);

            // Non-positive sizes fall back to fixed defaults, so Height 0 and Width -1 give a 40
            // by 235 button, while non-positive minimums keep the values the XAML already set.
            btn.Height = objButtonCtrlDefinition.Height > 0 ? objButtonCtrlDefinition.Height : 40;
            btn.Width = objButtonCtrlDefinition.Width > 0 ? objButtonCtrlDefinition.Width : 235;

            btn.MinWidth = objButtonCtrlDefinition.MinWidth > 0 ? objButtonCtrlDefinition.MinWidth : btn.MinWidth;
            btn.MinHeight = objButtonCtrlDefinition.MinHeight > 0 ? objButtonCtrlDefinition.MinHeight : btn.MinHeight;

            SetHorizontalAlignment(objButtonCtrlDefinition.HorizontalAlignment);
            SetVerticalAlignment(objButtonCtrlDefinition.VerticalAlignment);

            // Enabled and Visible apply to the whole control, not only the inner button.
            IsEnabled = Definition.Enabled;
            Visible = Definition.Visible;

            btn.DataContext = Definition;
            btn.IsDefault = objButtonCtrlDefinition.IsDefault;
            ApplyLabels();

            // Dispose removes this handler; Initialize adds it again each time it runs.
            btn.Click += new RoutedEventHandler(OnClick);

            // The subscription goes through Device.ResourceProvider, while the strings themselves
            // are resolved through Controller.ResourceProvider.
            if (Device != null && Device.ResourceProvider != null)
            {
                Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
            }
        }

        private void OnLanguageChanged(string culture)
        {
            ApplyLabels();
            SetTooltip();
        }

        private void SetTooltip()
        {
            if (Device == null || Device.FDADeviceConfiguration == null)
            {
                _Log.Error("ButtonControl :: SetTooltip : Failed to set tooltip for definition " + Definition + ". Device is Null");
                return;
            }

            // The variable is looked up by the control's Name, and its Description is used only as
            // a fallback.
            VariableDefinition varDef = Device.FDADeviceConfiguration.GetVariableDefinition(Definition.Name);

            // Priority is the control definition's Description, then the variable's Description,
            // then an empty collapsed tooltip.
            if (!string.IsNullOrEmpty(Definition.Description))
            {
                btn.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
            }
            else if (varDef != null && !string.IsNullOrEmpty(varDef.Description))
            {
                btn.ToolTip = Controller.ResourceProvider.GetString(varDef.Description);
            }
            else
            {
                // To disable the Tooltip method show
                ToolTip defTooltip = new ToolTip();
                // Assigning this object instead of leaving the old value also replaces a tooltip
                // set before a language change.
                defTooltip.Visibility = Visibility.Collapsed;
                btn.ToolTip = defTooltip;
            }
        }

        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                _Log.Debug("ButtonControl::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double left, top, right, bottom = 0;
            // Margin is a comma-separated string, and empty entries are dropped, so "5,,10" counts
            // as two entries.
            string[] arrMargin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // One value gives a uniform margin on this control, so "8" yields 8 on every side; two
            // or three values are logged and ignored.
            if (arrMargin.Count() == 1)
            {
                if (!double.TryParse(arrMargin[0].ToString(), out left))
                {
                    Logger.Debug("TabItemControl::SetMargin: Failed to set Margin. Left margin data " + arrMargin[0] + " is invalid");
                    return;
                }
                Margin = new Thickness(left);
            }
            else if (arrMargin.Count() >= 4)
            {
                // Each part must parse, and the first one that fails ends the method with no
                // margin applied.
                if (!double.TryParse(arrMargin[0].ToString(), out left))
                {
                    _Log.Debug("ButtonControl::SetMargin: Failed to set Margin for Control Definition " + arrMargin[0] + ". Left margin data is invalid");
                    return;
                }
                if (!double.TryParse(arrMargin[1].ToString(), out top))
                {
                    _Log.Debug("ButtonControl::SetMargin: Failed to set Margin for Control Definition " + arrMargin[1] + ". Top margin data is invalid");
                    return;
                }
                if (!double.TryParse(arrMargin[2].ToString(), out right))
                {
                    _Log.Debug("ButtonControl::SetMargin: Failed to set Margin for Control Definition " + arrMargin[2] + ". Right margin data is invalid");
                    return;
                }
                if (!double.TryParse(arrMargin[3].ToString(), out bottom))
                {
                    _Log.Debug("ButtonControl::SetMargin: Failed to set Margin for Control Definition " + arrMargin[3] + ". Bottom margin data is invalid");
                    return;
                }
                btn.Margin = new Thickness(left, top, right, bottom);
            }
            else
            {
                _Log.Debug("ButtonControl::SetMargin: Failed to set Margin for Control Definition " + Definition + ". Margin definition is invalid");
                return;
            }
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (Definition == null)
            {
                _Log.Error("ButtonControl:: OnClick : Button click event failed. Definition is Null");
                return;
            }

            if (Device == null || Controller == null)
            {
                _Log.Error("ButtonControl:: OnClick : Button click event failed. Device or Controller is Null");
                return;
            }

            ButtonDefinition objButtonCtrlDefinition = Definition as ButtonDefinition;
            if (objButtonCtrlDefinition == null)
            {
                _Log.Error("ButtonControl:: OnClick : Failed to typecast Control definition " + Definition + " to Button definition. Button Definition is Null");
                return;
            }

            btn.Focus();

            // An empty Action ends the click after focus has already moved to the button.
            if (string.IsNullOrEmpty(objButtonCtrlDefinition.Action))
            {
                _Log.Error("ButtonControl:: OnClick : Button click event failed for definition " + Definition.Name + ". Button action is null or empty");
                return;
            }

            // The control is disabled while ExecuteEvent runs, and the finally block enables it
            // again even if the action throws, whatever its enabled state was before the click.
            IsEnabled = false;
            try
            {
                Controller.ExecuteEvent(objButtonCtrlDefinition.Action);
            }
            finally
            {
                IsEnabled = true;
            }
        }

        private void ApplyLabels()
        {
            if (Controller == null || Controller.ResourceProvider == null || Definition == null)
            {
                _Log.Error("ButtonControl:: ApplyLabels : Failed to apply label. Controller or Definition is Null");
                return;
            }

            if (Device == null)
            {
                _Log.Error("ButtonControl :: SetLabel : Failed to set label for definition " + Definition + ". Device is Null");
                return;
            }

            // A missing device configuration is allowed here through the null-conditional call,
            // whereas SetTooltip logs and returns in that case.
            VariableDefinition varDef = Device.FDADeviceConfiguration?.GetVariableDefinition(Definition.Name);
            // The variable's Label wins over Definition.Label, which is the reverse of the tooltip
            // order, where the control's own Description comes first.
            if (varDef != null && !string.IsNullOrEmpty(varDef.Label))
            {
                btn.Content = Controller.ResourceProvider.GetString(varDef.Label);
            }
            else
            {
                btn.Content = Controller.ResourceProvider.GetString(Definition.Label);
            }
        }
        #endregion

        #region IReferenceTracking implementation
        /// <summary>
        /// Only on explicit disposal are both handlers removed, so the button and resource provider
        /// no longer hold references to this control. Clearing Controller and Definition afterwards
        /// makes any late call reach the null checks and return early.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                btn.Click -= OnClick;

                if (Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }
                Controller = null;
                Definition = null;
            }
            // The base Dispose runs for either value of the flag.
            base.Dispose(disposable);
        }
        #endregion
    }
}
