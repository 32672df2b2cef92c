/*
 * Shows a read-only, localized label in a WPF user control, with its text taken from the device's
 * resource provider and its layout taken from a configuration definition. A caller sets
 * Definition, Device and Logger and then calls Initialize. Initialize checks that the definition
 * is a StaticTextBlockDefinition, fills the text through ApplyLabels, and applies width, wrapping,
 * font, alignment and margin. It also subscribes to the provider's LanguageChanged event so the
 * text is re-read after a language switch, and Dispose removes that subscription and clears the
 * references. Enabled, Visible and SetLabelText hand their UI changes to the dispatcher thread, so
 * other threads may call them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using uDPI.Common.Localization;
using uDPI.Controls;
using uDPI.Log;
using uDPI.UI;
using System.Windows.Input;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for Static Text.xaml
    /// </summary>
    public partial class StaticTextBlock : UserControl, IControl, IDisposable
    {
        #region Data members

        /// <summary>
        /// Backing delegate for PropertyChanged: the explicit add/remove accessors combine handlers
        /// into it, and OnPropertyChanged invokes it.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        /// <summary>
        /// Holds the last value assigned through Enabled. It stays false until the setter runs and
        /// is never read back from IsEnabled.
        /// </summary>
        public bool _Enabled;
        /// <summary>
        /// Holds the last value assigned through Visible. It is false until set, whatever the
        /// control's actual Visibility is.
        /// </summary>
        public bool _Visible;

        #endregion

        #region Constructor(s)

        public StaticTextBlock()
        {
            // Builds the XAML-defined content, including txtStaticText, which ApplyLabels,
            // Initialize and SetLabelText write to.
            InitializeComponent();
            VerticalAlignment = System.Windows.VerticalAlignment.Center;

            // The control only displays text, so it is made unfocusable and tab navigation is
            // turned off; the Tab key then skips it and its children.
            Focusable = false;
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.None);
        }

        #endregion

        #region IControl Implementation

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string info)
        {
            // With no subscribers the delegate is null and nothing is raised.
            if (_PropertyChanged != null) _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        /// <summary>
        /// Characteristics of the control
        /// </summary>
        public uDPI.Common.ControlDefinition Definition { get; set; }

        /// <summary>
        /// Controller UI that uses this control
        /// </summary>
        public IWidgetController Controller { get; set; }

        /// <summary>
        /// Device this control belongs to
        /// </summary>
        public uDPI.Device.IClientDevice Device { get; set; }

        /// <summary>
        /// Receives every error and debug message in this class. It is dereferenced directly, so it
        /// is expected to be set before Initialize or ApplyLabels run.
        /// </summary>
        public uDPI.Log.ILogger Logger { get; set; }

        /// <summary>
        /// Enable or Disables the StaticLabel control on the UI
        /// </summary>
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                // The flag is stored on the calling thread first, so the getter returns it without
                // touching the dispatcher.
                this._Enabled = value;

                // WPF elements may only be changed on their dispatcher thread. From any other
                // thread the change goes through Dispatcher.Invoke, which blocks until the UI
                // thread has applied it.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.IsEnabled = value;
                    }));
                    return;
                }
                this.IsEnabled = value;
            }
        }

        /// <summary>
        /// Shows or Hides the StaticLabel control on the UI
        /// </summary>
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                // Stored before the thread check for the same reason as _Enabled.
                this._Visible = value;

                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Hiding uses Collapsed rather than Hidden, so the control also gives up
                        // its layout space instead of leaving a gap.
                        this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }));
                    return;
                }
                this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Applies the language specific resources that are set in the Configuration
        /// </summary>
        public virtual void ApplyLabels()
        {
            // Each guard logs and returns, leaving the text that is already shown unchanged.
            if (Definition == null)
            {
                Logger.Error("StaticTextBlock:: ApplyLabels : Failed to apply label. Definition is Null");
                return;
            }

            if (Device == null || Device.ResourceProvider == null)
            {
                Logger.Error("StaticTextBox:: ApplyLabels : Device Or Device.ResourceProvider is Null");
                return;
            }

            // Each indent level adds four spaces in front of the label. For example, TabIndent 2
            // with a label resolving to "Speed" produces eight spaces followed by "Speed".
            if (Definition.TabIndent > 0)
            {
                int tabIndent = Definition.TabIndent;
                var tabIndentString = new StringBuilder();
                while (tabIndent != 0)
                {
                    tabIndentString.Append("    ");
                    tabIndent--;
                }
                tabIndentString.Append(Device.ResourceProvider.GetString(Definition.Label));
                txtStaticText.Text = tabIndentString.ToString();
            }
            else if (Device != null && Device.ResourceProvider != null)
            {
                txtStaticText.Text = Device.ResourceProvider.GetString(Definition.Label);
            }

            // Makes the control the binding source for its own XAML, so bindings declared there
            // resolve against its properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Initializes the StaticTextBlock UI control with the definitions defined in Configuration
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("StaticTextBox:: Initialize : Failed to initialize. Definition is Null");
                return;
            }

            // Only StaticTextBlockDefinition carries the width, wrapping, font and alignment
            // settings used below. Any other definition type is logged and rejected before any
            // text is set.
            var staticTextDefinition = Definition as StaticTextBlockDefinition;
            if (staticTextDefinition == null)
            {
                Logger.Error(string.Format("StaticTextBlock:: Initialize : Failed to typecast Control definition {0} to Static TextBlock definition. Static TextBlock Definition is Null", Definition));
                return;
            }

            ApplyLabels();

            // A configured width of -1 means the inner text block takes the control's own Width.
            txtStaticText.Width = staticTextDefinition.Width != -1 ? staticTextDefinition.Width : Width;
            // The wrapping setting is compared case-insensitively: "true" or "TRUE" turns wrapping
            // on, any other non-empty value turns it off, and an empty or missing value leaves the
            // XAML default.
            if (!string.IsNullOrEmpty(staticTextDefinition.TextWrapping) && staticTextDefinition.TextWrapping.ToLower() == "true")
            {
                txtStaticText.TextWrapping = TextWrapping.Wrap;
            }
            else if (!string.IsNullOrEmpty(staticTextDefinition.TextWrapping))
            {
                txtStaticText.TextWrapping = TextWrapping.NoWrap;
            }

            SetFontWeight(staticTextDefinition);

            // A FontSize of 0 falls back to 10 points, which FontSizeConverter turns into
            // device-independent pixels (10 × 96 / 72 ≈ 13.33).
            FontSize = staticTextDefinition.FontSize != 0 ? staticTextDefinition.FontSize : (double)(new FontSizeConverter()).ConvertFrom("10pt");
            // Center is assigned first as the default, so an empty or unrecognized alignment
            // string leaves the control centered. The vertical pair below works the same way.
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            SetHorizontalAlignment(staticTextDefinition.TextAlignment);
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
            SetVerticalAlignment(staticTextDefinition.VerticalAlignment);
            // An empty Margin string yields Thickness(3,0,1,0) as left, top, right, bottom; any
            // other value is parsed by SetMargin.
            Margin = !string.IsNullOrEmpty(staticTextDefinition.Margin)
                     ? SetMargin(staticTextDefinition)
                     : new Thickness(3, 0, 1, 0);

            // This subscription lets the text follow language changes, and Dispose removes it.
            if (Device != null && Device.ResourceProvider != null)
            {
                Device.ResourceProvider.LanguageChanged += OnResourceProviderLanguageChanged;
            }
        }

        /// <summary>
        /// Matches "normal", "semibold" and "bold" in any letter case; any other value keeps the
        /// inherited font weight.
        /// </summary>
        private void SetFontWeight(StaticTextBlockDefinition staticTextDefinition)
        {
            switch (staticTextDefinition.FontWeight.ToLower())
            {
                case "normal":
                    {
                        FontWeight = System.Windows.FontWeights.Normal;
                        break;
                    }
                case "semibold":
                    {
                        FontWeight = System.Windows.FontWeights.SemiBold;
                        break;
                    }
                case "bold":
                    {
                        FontWeight = System.Windows.FontWeights.Bold;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Accepts "center", "left", "right" or "stretch" in any letter case; an empty or unknown
        /// value leaves HorizontalAlignment as it is.
        /// </summary>
        private void SetHorizontalAlignment(string hAlignment)
        {
            if (!string.IsNullOrEmpty(hAlignment))
            {
                switch (hAlignment.ToLower())
                {
                    case "center":
                        {
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                            break;
                        }
                    case "left":
                        {
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            break;
                        }
                    case "right":
                        {
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            break;
                        }
                    case "stretch":
                        {
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Accepts "bottom", "center", "stretch" or "top" in any letter case; an empty or unknown
        /// value leaves VerticalAlignment as it is.
        /// </summary>
        private void SetVerticalAlignment(string vAlignment)
        {
            if (!string.IsNullOrEmpty(vAlignment))
            {
                switch (vAlignment.ToLower())
                {
                    case "bottom":
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                            break;
                        }
                    case "center":
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            break;
                        }
                    case "stretch":
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                            break;
                        }
                    case "top":
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Parses "left,top,right,bottom" into a Thickness. Empty entries are dropped before
        /// counting, so "2,,4,6,8" reads as 2,4,6,8. Entries after the fourth are ignored, and
        /// fewer than four entries return the current Margin unchanged.
        /// </summary>
        private Thickness SetMargin(uDPI.Common.ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("StaticTextBlock::SetMargin: Failed to set Margin. No Margin definitions found");
            }

            double dblLeftMargin, dblTopMargin, dblRightMargin;
            double dblBottomMargin = 0;

            var margindata = ctrlDefinition.Margin.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margindata.Count() < 4)
            {
                Logger.Debug(
                    string.Format(
                        "StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid",
                        ctrlDefinition.Name));
                return Margin;
            }

            // A failed parse is only logged. TryParse leaves that side at 0 and the Thickness is
            // still built, so "2,x,2,4" gives (2,0,2,4).
            if (!double.TryParse(margindata[0].ToString(), out dblLeftMargin))
            {
                Logger.Debug(
                    string.Format(
                        "StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data {1} is invalid",
                        ctrlDefinition.Name, margindata[0]));
            }

            if (!double.TryParse(margindata[1].ToString(), out dblTopMargin))
            {
                Logger.Debug(
                    string.Format(
                        "StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data {1} is invalid",
                        ctrlDefinition.Name, margindata[1]));
            }

            if (!double.TryParse(margindata[2].ToString(), out dblRightMargin))
            {
                Logger.Debug(
                    string.Format(
                        "StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data {1} is invalid",
                        ctrlDefinition.Name, margindata[2]));
            }

            if (!double.TryParse(margindata[3].ToString(), out dblBottomMargin))
            {
                Logger.Debug(
                    string.Format(
                        "StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data {1} is invalid",
                        ctrlDefinition.Name, margindata[3]));
            }

            return new System.Windows.Thickness(dblLeftMargin, dblTopMargin, dblRightMargin, dblBottomMargin);
        }

        /// <summary>
        /// The provider passes the new culture, but it is not needed here, because ApplyLabels
        /// re-reads the label through the provider.
        /// </summary>
        private void OnResourceProviderLanguageChanged(string culture)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Replaces the localized text with the given string. Dispatcher.Invoke runs the assignment
        /// on the UI thread and returns once it is done. A later ApplyLabels, for example after a
        /// language change, overwrites this text again.
        /// </summary>
        public void SetLabelText(string text)
        {
            this.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        txtStaticText.Text = text;
                                                    }));
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// With true, unsubscribes from LanguageChanged so the provider no longer references this
        /// control or calls ApplyLabels on it, then drops the Device, Controller, Logger and
        /// Definition references. With false nothing is released.
        /// </summary>
        void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (Device != null)
                {
                    if (Device.ResourceProvider != null)
                    {
                        Device.ResourceProvider.LanguageChanged -= OnResourceProviderLanguageChanged;
                    }
                    Device = null;
                }
                Controller = null;
                Logger = null;
                Definition = null;
            }
        }
        #endregion
    }
}
