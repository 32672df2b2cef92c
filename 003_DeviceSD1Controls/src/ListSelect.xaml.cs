using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using uDPI.Common;
using uDPI.Configuration;
using uDPI.Controller;
using uDPI.Data;
using uDPI.Localization;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for ListSelect.xaml
    /// </summary>
    public partial class ListSelect : DataControl
    {
        /// <summary>
        /// The enabled state of the widget
        /// </summary>
        public override bool Enabled
        {
            get { return ListGrid.IsEnabled; }
            set
            {
                if (!Dispatcher.CheckAccess())
                    Dispatcher.Invoke(new System.Action(() => { ListGrid.IsEnabled = value; }));
                else
                    ListGrid.IsEnabled = value;
            }
        }

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ListSelect()
        {
            InitializeComponent();

            Listbox.PreviewKeyDown += new KeyEventHandler(OnListBoxPreviewKeyDown);
            Listbox.PreviewMouseDown += new MouseButtonEventHandler(OnListBoxPreviewMouseDown);
        }
        #endregion

        /// <summary>
        /// Initialization
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            //Configuration must be set or bail
            if (null == Device || null == Device.Package || null == Definition)
            {
                _Log.Error("ListSelect :: Initialize: Failed to initialize. Device or Definition is Null");
                return;
            }

            //Sets our widget to unavailable to start
            if (null != DataItem)
                DataItem.Status = IOStatus.Unavailable;

            Enabled = Definition.Enabled;
            Listbox.IsEnabled = Definition.Enabled;

            UnitLabel.Visibility = Definition.ShowUnit ? UnitLabel.Visibility : Visibility.Collapsed;

            SetDefinitionType();

            Listbox.Width = Definition.Width != -1 ? Definition.Width : Listbox.Width;
            Listbox.Height = Definition.Height != -1 ? Definition.Height : Listbox.Height;

            SetToolTip();
            SetMargin(Definition);
            ApplyControlState();
            DataContext = this;

            if (null != DataItem)
                DataItem.Status = IOStatus.Available;
            Listbox.IsTabStop = true; // Setting to true so that the items will tab
            if (Device.ResourceProvider != null)
                Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnLanguageChanged);
        }

        /// <summary>
        /// Called when the language has been changed
        /// </summary>
        /// <param name="culture">the new culture</param>
        private void OnLanguageChanged(string culture)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Sets our definition type derived from the <see cref="DataDefinition"/>
        /// </summary>
        private void SetDefinitionType()
        {
            if (Definition is WaveListBoxDefinition)
                ControlType = ControlStyle.Wave;
            else if (Definition is LineListBoxDefinition)
                ControlType = ControlStyle.Line;
            else if (Definition is ListBoxDefinition)
                ControlType = ControlStyle.Plain;
            else
                ControlType = ControlStyle.TextUnit;
        }

        /// <summary>
        /// Applies our control state
        /// </summary>
        protected override void ApplyControlState()
        {
            switch (ControlType)
            {
                case ControlStyle.Line:
                    SetLineStyle();
                    break;

                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;

                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;

                case ControlStyle.TextUnit:
                    SetTextUnitStyle();
                    break;
            }
        }

        /// <summary>
        /// Sets the view for the wave list box
        /// </summary>
        private void SetWaveStyle()
        {
            Label.Width = 180;
            Label.Margin = new Thickness(4, 0, 0, 0);

            Grid.SetColumn(Label, 1);
            Grid.SetRow(Label, 0);
            Grid.SetColumnSpan(Label, 3);

            Grid.SetColumn(StatusImage, 0);
            Grid.SetRow(StatusImage, 2);

            Grid.SetColumn(Listbox, 1);
            Grid.SetRow(Listbox, 2);

            Grid.SetColumn(UnitLabel, 2);
            Grid.SetRow(UnitLabel, 3);
        }

        /// <summary>
        /// Sets the style for the text unit where the label is not visible
        /// </summary>
        private void SetTextUnitStyle()
        {
            Label.Visibility = Visibility.Hidden;
            StatusImage.Visibility = Visibility.Hidden;

            Grid.SetColumn(Listbox, 0);
            Grid.SetRow(Listbox, 0);

            Grid.SetColumn(UnitLabel, 2);
            Grid.SetRow(UnitLabel, 0);
        }

        /// <summary>
        /// Sets the plain style of list box
        /// </summary>
        private void SetPlainStyle()
        {
            Label.Visibility = Visibility.Hidden;

            StatusImage.Margin = new Thickness(10, 0, 0, 0);

            Grid.SetColumn(Listbox, 0);
            Grid.SetRow(Listbox, 0);
            Grid.SetColumnSpan(Listbox, 4);
        }

        /// <summary>
        /// Sets the line style
        /// </summary>
        private void SetLineStyle()
        {
            Label.Width = 230;

            Grid.SetColumn(Label, 0);
            Grid.SetRow(Label, 0);

            Grid.SetColumn(StatusImage, 1);
            Grid.SetRow(StatusImage, 0);

            Grid.SetColumn(Listbox, 2);
            Grid.SetRow(Listbox, 0);

            Grid.SetColumn(UnitLabel, 3);
            Grid.SetRow(UnitLabel, 0);
        }

        /// <summary>
        /// Sets the label to the configuration label
        /// </summary>
        protected override void ApplyLabels()
        {
            if (null == Definition || null == Device)
            {
                _Log.Error("ListSelect :: ApplyLabels: Failed to apply label. Definition or Device is Null");
                return;
            }

            if (null == Device)
            {
                _Log.Error(string.Format("ListSelect :: ApplyLabels : Failed to apply label for definition {0}. Device is Null", Definition));
                return;
            }

            string labelText = string.Empty;
            VariableDefinition def = Device.FDADeviceConfiguration.GetVariableDefinition(Definition.Name);

            if (null != Definition)
                labelText = !string.IsNullOrEmpty(Definition.Label) ? Definition.Label : (null != DataItem ? DataItem.Definition.Label : string.Empty);
            else if (null != def && !string.IsNullOrEmpty(def.Label))
                labelText = def.Label;

            string text = string.Empty;

            if (null == Device.ResourceProvider)
            {
                _Log.Error(string.Format("ListSelect :: ApplyLabels : Failed to apply label for definition {0}. Device ResourceProvider is Null", Definition));
                return;
            }

            if (!string.IsNullOrEmpty(Definition.PrefixLabel))
            {
                text += Device.ResourceProvider.GetString(Definition.PrefixLabel);
                text += Definition.Delimiter;
            }

            text += Device.ResourceProvider.GetString(labelText);
            SetLabelText(text);
        }

        /// <summary>
        /// Update our list box items with the ui thread
        /// </summary>
        protected void UpdateListItems()
        {
            //Update our item colors
            foreach (EnumItem item in Listbox.Items) //Here we are iterating through all the items in the ListBox since those are of Datatype EnumItem
            {
                if (null == item || null == item.Value)
                    continue;

                string name = item.Name; //This returns the name of the EnumItem
                ListBoxItem container = Listbox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem; //This gets the ContainerFromItem from the item which was evaluated in the if statement. Returns the Container from ItemContainerGenerator
                if (null == container)
                {
                    _Log.Error(string.Format("ListSelect :: UpdateListItems: Failed to get EnumItem {0} item from listbox. ListBox item is Null", name));
                    continue;
                }

                if (null == DataItem || null == DataItem.DeviceValue)
                {
                    _Log.Error(string.Format("ListSelect :: UpdateListItems: Failed to update listbox items for EnumItem {0}. DataItem item is Null", name));
                    return;
                }

                //This checks if the datatype of the definition is bool or if the value itself is either true or false and sets the container background to white or yellow
                if (DataItem.Definition.DataType.ToLower() == "bool" || DataItem.DeviceValue.ToString().ToLower() == "true" || DataItem.DeviceValue.ToString().ToLower() == "false")
                {
                    string deviceItem = "false";
                    short boolCast = 0;

                    if (DataItem.DeviceValue.ToString().ToLower() == "1" || DataItem.DeviceValue.ToString().ToLower() == "true")
                    {
                        deviceItem = "true";
                        boolCast = 1;
                    }

                    if (item.Value.ToString().ToLower() == deviceItem.ToLower() || item.Value.ToString().ToLower() == boolCast.ToString().ToLower())
                        container.Background = new SolidColorBrush(Colors.White);
                    else
                        container.Background = new SolidColorBrush(Colors.Yellow);
                }
                else if (item.Value.ToString() == DataItem.DeviceValue.ToString())
                    container.Background = new SolidColorBrush(Colors.White);
                else
                    container.Background = new SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// Calls the OnPreEditAction for each registered mediator
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">event args for mouse down</param>
        private void OnListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (null != Controller && null != Controller.MediatorCollection)
            {
                foreach (IWidgetMediator mediator in Controller.MediatorCollection)
                {
                    if (null != mediator)
                        mediator.OnPreEditAction(this, new DataItemEventArgs(DataItem));
                }
            }
        }

        /// <summary>
        /// Calls the OnPreEditAction for each registered mediator
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">event args for keydown</param>
        private void OnListBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Notify our mediators of the pending edit
            if (null != Controller && null != Controller.MediatorCollection)
            {
                foreach (IWidgetMediator mediator in Controller.MediatorCollection)
                {
                    if (null != mediator)
                        mediator.OnPreEditAction(this, new DataItemEventArgs(DataItem));
                }
            }
        }

        /// <summary>
        /// Sets the listbox width
        /// </summary>
        /// <param name="width">the widget width</param>
        public void SetWidth(int width)
        {
            if (Dispatcher.CheckAccess())
            {
                Listbox.Width = width;
                StatusImage.Visibility = Visibility.Hidden;
            }
            else
                Dispatcher.Invoke(new System.Action(() => { SetWidth(width); }));
        }

        /// <summary>
        /// Sets the visibility of the status image
        /// </summary>
        /// <param name="visibility">the image visibility</param>
        public void SetStatusVisibility(Visibility visibility)
        {
            if (Dispatcher.CheckAccess())
                StatusImage.Visibility = visibility;
            else
                Dispatcher.Invoke(new System.Action(() => { SetStatusVisibility(visibility); }));
        }

        /// <summary>
        /// Called when our properties have been changed
        /// </summary>
        /// <param name="e">event args</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == "Name" && null != Definition)
            {
                Definition.Name = e.NewValue as string;
            }
        }

        #region XAML Event Handling
        /// <summary>
        /// Calls the <see cref="UpdateListItems"/> function
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event args</param>
        private void ListBoxDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateListItems();
        }

        /// <summary>
        /// Called when the list box selection has changed
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the selection changed event</param>
        private void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnumItem item = (sender as ListBox).SelectedItem as EnumItem;
            if (null != DataItem && null != item)
            {
                EnumItem dataItem = (DataItem as EnumDataItem).GetCurrentDataItem();
                if (item != dataItem)
                    DataItem.SetUserValue(item);
            }

            UpdateListItems();
        }
        #endregion

        protected override void Dispose(bool disposable)
        {
            if (null != Listbox)
            {
                Listbox.PreviewKeyDown -= new KeyEventHandler(OnListBoxPreviewKeyDown);
                Listbox.PreviewMouseDown -= new MouseButtonEventHandler(OnListBoxPreviewMouseDown);

                if (null != Device && null != Device.ResourceProvider)
                    Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(OnLanguageChanged);

                if (null != ListGrid)
                {
                    ListGrid.Children.Remove(Label);
                    UnregisterName("Label");
                    Label = null;

                    ListGrid.Children.Remove(StatusImage);
                    UnregisterName("StatusImage");
                    StatusImage = null;

                    ListGrid.Children.Remove(Listbox);
                    UnregisterName("Listbox");
                    Listbox = null;

                    UnregisterName("ListGrid");
                    ListGrid = null;
                }
            }

            //Call the base dispose
            base.Dispose(disposable);
        }
    }
}
