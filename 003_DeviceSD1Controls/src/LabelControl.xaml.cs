/*
 * Shows a caption, a value and a unit in a three-column grid whose arrangement depends on the
 * concrete definition type. Initialize picks the style from the definition, positions the three
 * text blocks and subscribes to language changes, so the labels are reapplied for each new
 * culture. Dispose removes that subscription and releases the named text blocks before the base
 * disposal runs.
 */
using System.Windows;
using System.Windows.Controls;
using uDPI.Common;
using uDPI.Localization;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for LabelControl.xaml
    /// </summary>
    public partial class LabelControl : DataControl
    {
        public LabelControl()
        {
            this.InitializeComponent();
        }

        public override void Initialize()
        {
            base.Initialize();
            if (Definition == null)
            {
                _Log.Error("LabelControl:: Initialize : Failed to initialize. Definition is Null");
                return;
            }

            ApplyLabels();
            Unit.Visibility = (Definition.ShowUnit == false) ? Visibility.Collapsed : Unit.Visibility;
            // The style must be set before ApplyControlState, because that switch reads
            // ControlType; a definition of none of the three types leaves ControlType as it was.
            SetDefinitionType();
            SetMargin(Definition);
            ApplyControlState();
            // A width of -1 keeps the caption's current width.
            Label.Width = (Definition.Width != -1) ? Definition.Width : Label.Width;
            if (Device.ResourceProvider != null)
            {
                Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnLanguageChanged);
            }
            this.DataContext = this;

        }

        /// <summary>
        /// Runs on every language change; the culture argument goes unused and ApplyLabels is
        /// simply run again.
        /// </summary>
        private void OnLanguageChanged(string culture)
        {
            ApplyLabels();
        }

        private void SetDefinitionType()
        {
            
            // LabelDefinition maps to Plain, LineLabelDefinition to Line and WaveLabelDefinition
            // to Wave; checks run in that order and the first match wins.
            if ((Definition as LabelDefinition) != null)
            {
            
                ControlType = ControlStyle.Plain;
                LabelDefinition lblDefinition = Definition as LabelDefinition;
                SetMargin(lblDefinition);
                return;
            }

            if ((Definition as LineLabelDefinition) != null)
            {
                ControlType = ControlStyle.Line;
                return;
            }


            if ((Definition as WaveLabelDefinition) != null)
            {
                ControlType = ControlStyle.Wave;
                return;
            }
        }

        protected override void ApplyControlState()
        {
            switch (ControlType)
            {
                case (ControlStyle.Line):
                    SetLineStyle();
                    break;
                case (ControlStyle.Wave):
                    SetWaveStyle();
                    break;
                case (ControlStyle.Plain):
                    SetPlainStyle();
                    break;
            }
        }

        /// <summary>
        /// The caption spans all three columns of row 0, with the value and unit below it in row 1,
        /// columns 0 and 1.
        /// </summary>
        private void SetWaveStyle()
        {
            Grid.SetRow(Label, 0);
            Grid.SetColumn(Label,0);
            Grid.SetColumnSpan(Label,3);

            Grid.SetColumn(Text, 0);
            Grid.SetRow(Text, 1);

            Grid.SetColumn(Unit,1);
            Grid.SetRow(Unit, 1);
        }

        /// <summary>
        /// The caption keeps row 0, column 0 from the markup, and the value and unit follow it on
        /// the same row.
        /// </summary>
        private void SetLineStyle()
        {
            Grid.SetColumn(Text, 1);
            Grid.SetRow(Text, 0);

            Grid.SetColumn(Unit, 2);
            Grid.SetRow(Unit, 0);
        }
        /// <summary>
        /// Shows the caption and the value; the unit keeps the ShowUnit visibility set earlier in
        /// Initialize.
        /// </summary>
        private void SetPlainStyle()
        {
            Text.Visibility = Label.Visibility = System.Windows.Visibility.Visible;
        }


        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                
                if (Device != null && Device.ResourceProvider != null)
                {
                    // A new delegate for the same method and instance compares equal, so this
                    // removes the earlier subscription.
                    Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(OnLanguageChanged); 
                }
                // The names are unregistered and the fields nulled before the base disposal runs.
                this.UnregisterName ("Label");
                  Label = null;
                  this.UnregisterName("Text");
                  Text = null;
                  this.UnregisterName("Unit");
                  Unit = null;
            }
            base.Dispose(disposable);
        }
    }
}
