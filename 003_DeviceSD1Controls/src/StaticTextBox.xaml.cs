/*
 * Displays a localized, read-only value in a TextBox subclass configured from a control
 * definition. It follows the same labeling scheme as StaticTextBlock but writes to its own Text.
 * After Definition, Device and Logger are set, Initialize applies a default margin and the
 * localized text. If the definition is a StaticTextBlockDefinition, it then applies width, font
 * weight, alignment, margin, background and the enabled state. Initialize also subscribes to
 * LanguageChanged so the text refreshes on a language switch, and Dispose unsubscribes; Enabled,
 * Visible and SetLabelText marshal their changes onto the UI thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using uDPI.Common.Localization;
using uDPI.UI;
using System.Windows.Input;
using System.Windows.Media;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for Static Text.xaml
    /// </summary>
    public class StaticTextBox : TextBox, IControl, IDisposable
    {
        #region Data members

        /// <summary>
        /// Backing delegate for PropertyChanged: the explicit add/remove accessors combine handlers
        /// into it, and OnPropertyChanged invokes it.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        /// <summary>
        /// Holds the last value assigned through Visible. It is false until set, whatever the
        /// control's actual Visibility is.
        /// </summary>
        public bool _Visible;

        #endregion

        #region Constructor(s)

        public StaticTextBox()
        {
            // No InitializeComponent call is needed: the class derives directly from TextBox and
            // has no XAML content of its own.
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
            
            // The box only displays text, so it is made unfocusable and the Tab key skips it.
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
        /// is expected to be set before Initialize.
        /// </summary>
        public uDPI.Log.ILogger Logger { get; set; }

        /// <summary>
        /// Enable or Disables the StaticLabel control on the UI
        /// </summary>
        public bool Enabled
        {
            // Unlike Visible, no separate flag is kept: the state is read straight from IsEnabled.
            get { return this.IsEnabled; }
            set
            {
                // Elements may only be changed on their dispatcher thread. From any other thread
                // the change goes through Dispatcher.Invoke, which waits until the UI thread has
                // applied it.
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
                this._Visible=value;

                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Hiding uses Collapsed, so the box also gives up its layout space.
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
        public void ApplyLabels()
        {
            // Each guard logs and returns, leaving the current Text unchanged.
            if (Definition == null)
            {
                Logger.Error("StaticTextBox:: ApplyLabels : Failed to apply label. Definition is Null");
                return;
            }

            if(Device == null || Device.ResourceProvider == null)
            {
                Logger.Error("StaticTextBox:: ApplyLabels : Device Or Device.ResourceProvider is Null");
                return;
            }
            
            // Each indent level prefixes four spaces. For example, TabIndent 3 puts twelve spaces
            // before the localized string.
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
                Text = tabIndentString.ToString();
            }
            else
            {
                Text = Device.ResourceProvider.GetString(Definition.Label);
            }
            
            // Makes the box the binding source for its own bindings.
            this.DataContext = this;
        }

        /// <summary>
        /// Initializes the StaticTextBox UI control with the definitions defined in Configuration
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("StaticTextBox:: Initialize : Failed to initialize. Definition is Null");
                return;
            }

            // This default margin and the label are applied before the type check. A definition
            // that is not a StaticTextBlockDefinition therefore still gets margin (1,5,1,5) and
            // localized text, and the SetMargin call below may replace this margin.
            Margin = new Thickness(1, 5, 1, 5);
            ApplyLabels();

            // Width, font, alignment, margin and background come only from a
            // StaticTextBlockDefinition. Any other type is logged and the remaining setup is
            // skipped.
            var staticTextDefinition = Definition as StaticTextBlockDefinition;
            if(staticTextDefinition == null)
            {
                Logger.Error(string.Format("StaticTextBox:: Initialize : Failed to typecast Control definition {0} to Static TextBlock definition. Static TextBlock Definition is Null", Definition));
                return;
            }
            // A configured width of -1 keeps the box's current Width.
            Width = staticTextDefinition.Width != -1 ? staticTextDefinition.Width : Width;
            // The box starts disabled, but Enabled is assigned from Definition.Enabled at the end
            // of this method, and that later value decides the final state.
            IsEnabled = false;
            // Keeps the box at least 220 device-independent pixels wide, whatever Width was
            // configured.
            MinWidth = 220;
            SetFontWeight(staticTextDefinition);

            // Center is set first as the default, so an empty or unknown alignment string leaves
            // the box centered. Vertical alignment below works the same way.
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            SetHorizontalAlignment(staticTextDefinition.TextAlignment);
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
            SetVerticalAlignment(staticTextDefinition.VerticalAlignment);
            // The (1,5,1,5) margin set above remains unless the definition's Margin string parses
            // fully.
            SetMargin(staticTextDefinition);
            SetBackGround();
            Enabled = Definition.Enabled;

            // This subscription keeps the text in step with language changes, and Dispose removes
            // it.
            if(Device != null && Device.ResourceProvider != null)
            {
                Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
            }
        }

        /// <summary>
        /// Converts the definition's Background string with BrushConverter, which accepts named
        /// colors such as "Red" and hex forms such as "#FF0000". An empty or missing value keeps
        /// the current Background.
        /// </summary>
        private void SetBackGround()
        {
            if (Definition != null && !string.IsNullOrEmpty(Definition.Background))
            {
                System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
                System.Windows.Media.Brush brush = (System.Windows.Media.Brush)converter.ConvertFromString(Definition.Background);

                Background = brush;

            }
        }


        /// <summary>
        /// Matching here is case-sensitive: only "Normal", "SemiBold" and "Bold" are recognized.
        /// For example, "bold" matches none of them, and the font weight stays unchanged.
        /// </summary>
        private void SetFontWeight(StaticTextBlockDefinition staticTextDefinition)
        {
            switch (staticTextDefinition.FontWeight)
            {
                case "Normal":
                    {
                        FontWeight = System.Windows.FontWeights.Normal;
                        break;
                    }
                case "SemiBold":
                    {
                        FontWeight = System.Windows.FontWeights.SemiBold;
                        break;
                    }
                case "Bold":
                    {
                        FontWeight = System.Windows.FontWeights.Bold;
                        break;
                    }
                default:
                    break;
            }            
        }

        /// <summary>
        /// Accepts "center", "left", "right" or "stretch" in any letter case; anything else leaves
        /// HorizontalAlignment as it is.
        /// </summary>
        private void SetHorizontalAlignment(string hAlignment)
        {
            if(!string.IsNullOrEmpty(hAlignment))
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
        /// Accepts "center", "bottom", "top" or "stretch" in any letter case; anything else leaves
        /// VerticalAlignment as it is.
        /// </summary>
        private void SetVerticalAlignment(string vAlignment)
        {
            if(!string.IsNullOrEmpty(vAlignment))
            {
                switch (vAlignment.ToLower())
                {
                    case "center":
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            break;
                        }
                    case "bottom":
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                            break;
                        }
                    case "top":
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            break;
                        }
                    case "stretch":
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                            break;
                        }
                    default:
                        break;
                }                
            }
        }
  
        /// <summary>
        /// Applies a margin only if every part is valid. For example, "1,2,3,4" becomes
        /// Thickness(1,2,3,4), while fewer than four non-empty entries or any unparsable entry,
        /// such as "1,x,3,4", is logged and leaves Margin as it was. Empty entries are dropped
        /// before counting, and entries after the fourth are ignored.
        /// </summary>
        private void SetMargin(uDPI.Common.ControlDefinition ctrlDefinition)
        {
            if (ctrlDefinition == null || string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("StaticTextBox::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double dblLeftMargin, dblTopMargin, dblRightMargin;
            double dblBottomMargin = 0;

            var margindata = ctrlDefinition.Margin.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margindata.Count() < 4)
            {
                Logger.Debug("StaticTextBox::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            if (!double.TryParse(margindata[0].ToString(), out dblLeftMargin))
            {
                Logger.Debug(string.Format("StaticTextBox::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margindata[0]));
                return;
            }

            if (!double.TryParse(margindata[1].ToString(), out dblTopMargin))
            {
                Logger.Debug(string.Format("StaticTextBox::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margindata[1]));
                return;
            }

            if (!double.TryParse(margindata[2].ToString(), out dblRightMargin))
            {
                Logger.Debug(string.Format("StaticTextBox::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margindata[2]));
                return;
            }

            if (!double.TryParse(margindata[3].ToString(), out dblBottomMargin))
            {
                Logger.Debug(string.Format("StaticTextBox::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margindata[3]));
                return;
            }

            Margin = new Thickness(dblLeftMargin, dblTopMargin, dblRightMargin, dblBottomMargin);
        }

        /// <summary>
        /// Performs tasks associated with de-allocating memory
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Performs tasks associated with de-allocating memory
        /// </summary>
        /// <param name="disposable">True indicates Dispose(), false indicates Finalize()</param>
        public virtual void Dispose(bool disposable)
        {
            // With true, unsubscribes from LanguageChanged so the provider stops calling
            // ApplyLabels on this box, then clears only Device. Controller, Logger and Definition
            // keep their references.
            if(disposable)
            {
                if(Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                Device = null;
            }
        }
        
        /// <summary>
        /// The provider passes the new culture, but ApplyLabels re-reads the label through the
        /// provider, so the argument is not used.
        /// </summary>
        private void OnLanguageChanged(string culture)
        {
            ApplyLabels();            
        }

        /// <summary>
        /// Replaces the localized text with the given string, running the assignment synchronously
        /// on the UI thread. The next ApplyLabels, for example after a language change, overwrites
        /// it again.
        /// </summary>
        public void SetLabelText(string text)
        {
            this.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        Text = text;
                                                    }));
        }

        #endregion
    }
}
