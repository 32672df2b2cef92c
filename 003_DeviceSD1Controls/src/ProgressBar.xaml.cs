/*
 * A progress-bar data control configured from its definition. After base initialization it binds
 * the definition's data item and updates the text. It then sizes and sets the range of the inner
 * Progress element from a ProgressBarDefinition, resets the value to 0 and makes itself the
 * binding source.
 */
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using uDPI.Configuration;
using uDPI.Core;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml
    /// </summary>
    public partial class ProgressBar : DataControl
    {
        public ProgressBar()
        {
            InitializeComponent();
        }

        public override void Initialize()
        {
            base.Initialize();

            if (Definition == null)
            {
                _Log.Error("ProgressBar:: Initialize : Failed to initialize. Definition is Null", uDPI.Log.LogType.FileAndEvent);
                return;
            }

            SetDataItem(Definition.DataItem);
            UpdateText();

            ProgressBarDefinition progressBarDefinition = Definition as ProgressBarDefinition;

            // If the definition is not a ProgressBarDefinition, the data item stays bound and the
            // text stays updated, but the range, the starting value and the DataContext are never
            // set.
            if (progressBarDefinition == null)
            {
                Logger.Error(string.Format("ProgressBar::Initialize: Failed to typecast Control definition {0} as progress bar definition. Progress bar definition is Null", Definition), uDPI.Log.LogType.FileAndEvent);
                return;
            }

            // A width of zero or less keeps the width already set on the element.
            Progress.Width = progressBarDefinition.Width > 0 ? progressBarDefinition.Width : Progress.Width;
            Progress.Minimum = progressBarDefinition.Minimum;
            Progress.Maximum = progressBarDefinition.Maximum;
            
            // The value starts at 0 whatever Minimum is. DataContext is assigned last, so bindings
            // see the configured control.
            DataItem.SetValue(0);

            DataContext = this;
        }
    }
}
