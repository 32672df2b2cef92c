/*
 * Records one sample per second of a device value, its lower and upper limits and a first source
 * value into fixed 10001-slot buffers, and renders a window of those buffers with ChartDirector
 * inside a Windows Forms host. Initialize wires the data items, toolbar and online-state handler,
 * then InitChartViewer maps the x full range to sample indices 0..10000 and triggers the first
 * viewport update. Each OnDataItemRead appends due samples, or shifts the buffers once full, and
 * calls updateViewPort; the resulting OnViewPortChanged keeps the window on recorded data and
 * calls DrawChart, which rebuilds the whole chart from the window slice. Y-axis bounds come from
 * static definition text or live limit items through SetChartLimit and SetYAxisLimit, and the same
 * bounds drive the shaded areas. Going offline, a system time change or a data-context change
 * empties the buffers and restarts recording at the current time.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ChartDirector;
using DeviceSD1.Controls;
using uDPI;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Log;
using UserControl = System.Windows.Controls.UserControl;
using RadioButton = System.Windows.Forms.RadioButton;
using ToolTip = System.Windows.Forms.ToolTip;
using Image = System.Drawing.Image;
using FontStyle = System.Drawing.FontStyle;
using Font = System.Drawing.Font;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for MultilineChart.xaml
    /// </summary>
    public partial class MultilineChart : DataControl
    {
        #region Private Variables
        /// <summary>
        /// The number of data samples in the testing period.
        /// </summary>
        private const int _DataSize = 10001;
        /// <summary>
        /// The Next Data time.
        /// </summary>
        private DateTime _NextDataTime = DateTime.MinValue;
        /// <summary>
        /// The End Time.
        /// </summary>
        private DateTime _EndTime = DateTime.MinValue;
        /// <summary>
        /// The TimeStamps for the entire data series.
        /// </summary>
        private DateTime[] _TimeStamps;
        /// <summary>
        /// The datasets for the entire data series. The size is _DataSize.
        /// The dataset for Chart Value.
        /// </summary>
        private double[] _DataSeriesA;
        /// <summary>
        /// The datasets for the entire data series. The size is _DataSize.
        /// The dataset for Upper Limit.
        /// </summary>
        private double[] _DataSeriesB;
        /// <summary>
        /// The datasets for the entire data series. The size is _DataSize.
        /// The dataset for Lower Limit
        /// </summary>
        private double[] _DataSeriesC;
        /// <summary>
        /// The datasets for the entire data series. The size is _DataSize.
        /// The dataset for First Source.
        /// </summary>
        private double[] _DataSeriesD;
        /// <summary>
        /// The string store the label information.
        /// </summary>
        private string[] _LabelList = new string[11];
        /// <summary>
        /// The current index.
        /// </summary>
        private int _CurrentIndex;
        /// <summary>
        /// The StartTime.
        /// </summary>
        private DateTime _StartTime;
        /// <summary>
        /// Time Stamps for the view port.
        /// </summary>
        private DateTime[] _ViewPortTimeStamps;
        /// <summary>
        /// Data set A for the view port.
        /// </summary>
        private double[] _ViewPortDataSeriesA;
        /// <summary>
        /// Data set B for the view port.
        /// </summary>
        private double[] _ViewPortDataSeriesB;
        /// <summary>
        /// Data set C for the view port.
        /// </summary>
        private double[] _ViewPortDataSeriesC;
        /// <summary>
        /// The _ViewPortDataSeriesD double type array variable
        /// </summary>
        private double[] _ViewPortDataSeriesD;
        /// <summary>
        /// Data set E for the view port.
        /// </summary>
        private double[] _ViewPortDataSeriesE;
        /// <summary>
        /// Data set F for the view port.
        /// </summary>
        private double[] _ViewPortDataSeriesF;
        /// <summary>
        /// Data set G for the view port.
        /// </summary>
        private double[] _ViewPortDataSeriesG;
        /// <summary>
        /// Y-Axis minimum value
        /// </summary>
        private double _YAxisLowerLimit;
        /// <summary>
        /// Y-Axis maximum value
        /// </summary>
        private double _YAxisUpperLimit;
        /// <summary>
        /// The Lower Limit Dataitem Name
        /// </summary>
        private string _LowerLimitItemName;
        /// <summary>
        /// The _UpperLimitItemName string variable
        /// </summary>
        private string _UpperLimitItemName = string.Empty;
        /// <summary>
        /// The XYChart Viewer.
        /// </summary>
        private XYChart _XYChart;
        #region Chart

        /// <summary>
        /// checking wheter chart uits initialized already or not
        /// </summary>
        private bool _LimitInitialized;

        /// <summary>
        /// bottom fill area limit.
        /// </summary>
        private double _BottomFillAreaLimit;

        /// <summary>
        /// top fill area limit.
        /// </summary>
        private double _TopFillAreaLimit;

        /// <summary>
        /// digital value.
        /// </summary>
        private double _DigitalValue;

        /// <summary>
        /// indicates the chart viewer is initialized or not.
        /// </summary>
        private bool _IsInitialized;

        #region "Area Layer"
        /// <summary>
        /// The Bottom Area Layor.
        /// </summary>
        private AreaLayer _BottomFill;

        /// <summary>
        /// The Top Area Layor.
        /// </summary>
        private AreaLayer _TopFill;
        #endregion

        #region "Line Layer"
        /// <summary>
        /// The Line Layor.
        /// </summary>
        private LineLayer _Layer;
        #endregion

        #endregion

        /// <summary>
        /// The Old value for the Y-Axis minimum value
        /// </summary>    
        private double _OldYAxisLowerLimit;

        /// <summary>
        /// The Old value for the Y-Axis maximum value
        /// </summary>
        private double _OldYAxisUpperLimit;

        /// <summary>
        /// The Data Value double type variable
        /// </summary>
        private double _DataValue;

        /// <summary>
        /// The Lower Limit double type variable
        /// </summary>
        private double _LowerLimit;

        /// <summary>
        /// The Upper Limit double type variable
        /// </summary>
        private double _UpperLimit;

        /// <summary>
        /// The First Value double type variable
        /// </summary>
        private double _FirstValue;

        /// <summary>
        /// The _ChartType string variable
        /// </summary>
        private string _ChartType = string.Empty;

        /// <summary>
        /// variable for checking the continious unit value
        /// </summary>
        private int _UnitCount;

        /// <summary>
        /// variable to check the unit property value changed or not
        /// </summary>       
        private string _OldUnit = string.Empty;

        /// <summary>
        /// variable to check first source have valid value or not
        /// </summary>
        private bool _IsFirstValueRead;

        /// <summary>
        /// The first Source DataItem
        /// </summary>
        private DataItem _FirstSourceDataItem;

        /// <summary>
        /// The firstsource dataItem value
        /// </summary>
        private object _FirstSourceDataItemValue;

        /// <summary>
        /// first source dataItem
        /// </summary>
        protected DataItem FirstSourceDataItem
        {
            get { return _FirstSourceDataItem; }
            set
            {
                // SetFirstSourceData assigns the backing field directly, so only writes through
                // this setter raise the FirstSourceDataItem notification below.
                _FirstSourceDataItem = value;
                OnPropertyChanged("FirstSourceDataItem");
            }
        }

        /// <summary>
        /// gets firstsource dataItem Value
        /// </summary>
        protected object FirstSourceDataItemValue
        {
            // OnDataItemRead parses this value for every sample; while it is
            // null or not numeric, that method returns before storing anything.
            get { return _FirstSourceDataItemValue; }
            set
            {
                // No change notification is raised here, unlike FirstSourceDataItem;
                // FirstSourceDataItemPropertyChanged writes the backing field directly.
                _FirstSourceDataItemValue = value;
            }
        }
        #endregion

        #region Chart License Key
        /// <summary>
        /// The Chart License Key
        /// </summary>
        private readonly string _ChartLicenseKey = "YOUR-CHARTDIRECTOR-LICENSE-CODE";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MultilineChart class.
        /// </summary>
        public MultilineChart()
        {
            // InitializeComponent must run first so the named Windows Forms controls (chartViewer,
            // the four buttons, Title) exist before Initialize touches them.
            InitializeComponent();

            // All four series and the timestamp buffer share the length _DataSize (10001), so slot
            // i lines up with x value i on the 0..10000 full range set in InitChartViewer.
            _TimeStamps = new DateTime[_DataSize];

            _DataSeriesA = new double[_DataSize];

            _DataSeriesB = new double[_DataSize];

            _DataSeriesC = new double[_DataSize];

            _DataSeriesD = new double[_DataSize];

            // The license code is registered with ChartDirector here, before InitChartViewer or
            // DrawChart build any XYChart.
            Chart.setLicenseCode(_ChartLicenseKey);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Method for basic initialization of the chart control
        /// </summary>
        public override void Initialize()
        {
            // Base initialization runs first; Definition, DataItem, Controller and Device used
            // below are inherited members of the base control.
            base.Initialize();

            // Each missing prerequisite logs and returns, which leaves the Windows Forms host
            // hidden as declared in the markup, because only InitChartViewer makes it visible.
            if (Definition == null)
            {
                _Log.Error("MultilineChart::Initialize : Failed to initialize chart. Definition is Null", LogType.FileOnly);
                return;
            }

            ChartControlDefinition chartDefinition = Definition as ChartControlDefinition;
            if (chartDefinition == null || DataItem == null)
            {
                _Log.Error(string.Format("MultilineChart:: Initialize : Failed to initialize chart. Chart Control Definition {0} or DataItem is Null", Definition.Name), LogType.FileOnly);
                return;
            }

            // Binds the main plotted item named by the definition before the first source is
            // subscribed and the unit item is set.
            SetDataItem(chartDefinition.DataItem);

            SetSourceData();

            if (DataItem.Definition == null)
            {
                _Log.Error(string.Format("MultilineChart:: Initialize : Failed to initialize chart. Chart Control Definition {0} is Null", Definition.Name), LogType.FileOnly);
                return;
            }
            // The unit item is watched later in DrawChart: once its device value changes from the
            // first one seen, the recorded value series are cleared.
            SetUnitDataItem(DataItem.Definition.Unit);

            // Toolbar images are read from the device package, so this step needs Device; a
            // missing image is logged and that button simply has no picture.
            LoadToolbar();

            // if controller or resource provider is null, then labels are shown directly without translation

            if (Controller != null && Controller.ResourceProvider != null && !string.IsNullOrEmpty(chartDefinition.Label))
            {
                // A non-empty label is treated as a resource key and translated; without a
                // controller or resource provider the raw label is shown as it is.
                Title.Text = Controller.ResourceProvider.GetString(chartDefinition.Label);
            }
            else
            {
                Title.Text = chartDefinition.Label;
            }
            Title.Font = new Font("Arial Bold", 10, System.Drawing.FontStyle.Bold);
            if (Device != null)
            {
                // Going offline empties all buffers through this handler; Dispose removes the
                // subscription again.
                Device.OnlineStateChangedEvent += Device_OnlineStateChangedEvent;
            }
            // A data-context change or a system time change also empties the buffers; Dispose
            // removes both handlers.
            DataContextChanged += OnDataContextChanged;
            Microsoft.Win32.SystemEvents.TimeChanged += SystemEventsTimeChanged;
            
            // The definition's limit item names are handed to the base class; OnDataItemRead later
            // parses LowerLimitDataItemValue and UpperLimitDataItemValue for every sample.
            SetUpperLimitItem(chartDefinition.UpperLimit);
            SetLowerLimitItem(chartDefinition.LowerLimit);
            // Chart setup runs last because it makes the host visible and triggers the first draw,
            // which needs the data items, unit item and limits set above.
            InitChartViewer();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// preparing the toolbars which is used to zoom/pan/home the chart
        /// </summary>
        private void LoadToolbar()
        {
            // Images first, then tooltips; the tooltip step returns early without a controller or
            // resource provider, leaving the buttons without tooltips.
            LoadToolbarImageControls();
            LoadToolbarToolTips();
        }
        /// <summary>
        /// Adding Zoom/Pan/Home Toolbar Images for the chart
        /// </summary>
        private void LoadToolbarImageControls()
        {
            // Each image is loaded in its own block, so one missing file only leaves that button
            // blank while the others still load.
            using (System.IO.Stream stream = GetImageStream("Hand.png"))
            {
                if (stream != null)
                {
                    //assigning hand image for the pan button
                    handBtn.BackgroundImage = Image.FromStream(stream);
                    stream.Close();
                }
                else
                {
                    Logger.Error("MultilineChart::LoadToolbar : Failed to load Hand image. Stream is Null", LogType.FileOnly);
                }
            }
            using (System.IO.Stream stream = GetImageStream("ZoomIn.png"))
            {
                if (stream != null)
                {
                    //assigning zoomIn image for the zoomIn button
                    zoomInBtn.BackgroundImage = Image.FromStream(stream);
                    stream.Close();
                }
                else
                {
                    Logger.Error("MultilineChart::LoadToolbar : Failed to load ZoomIn image. Stream is Null", LogType.FileOnly);
                }
            }
            using (System.IO.Stream stream = GetImageStream("ZoomOut.png"))
            {
                if (stream != null)
                {
                    //assigning zoomOut image for the zoomOut button
                    zoomOutBtn.BackgroundImage = Image.FromStream(stream);
                    stream.Close();
                }
                else
                {
                    Logger.Error("MultilineChart::LoadToolbar : Failed to load ZoomOut image. Stream is Null", LogType.FileOnly);
                }
            }
            using (System.IO.Stream stream = GetImageStream("Home.jpg"))
            {
                if (stream != null)
                {
                    //assigning Home image for the home button
                    homeBtn.BackgroundImage = Image.FromStream(stream);
                    stream.Close();
                }
                else
                {
                    Logger.Error("MultilineChart::LoadToolbar : Failed to load Home image. Stream is Null", LogType.FileOnly);
                }
            }
        }

        /// <summary>
        /// Adding the tooltips for the toolbar buttons. 
        /// </summary>
        private void LoadToolbarToolTips()
        {
            // One ToolTip instance serves all four buttons; ShowAlways lets the tips appear even
            // when the hosting form is not the active window.
            ToolTip tooltip = new ToolTip {ShowAlways = true};

            //Pan button tooltip
            if (Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error(string.Format("MultilineChart :: LoadToolbarToolTips : Failed to Load ToolBar ToolTips. Controller {0} or ResourceProvider is Null", Controller != null ? Controller.Name : null), LogType.FileOnly);
                return;
            }

            // Tooltip texts are resource keys resolved through the controller's resource provider.
            tooltip.SetToolTip(handBtn, Controller.ResourceProvider.GetString("res_HandPan"));

            //ZoomIn button tooltip
            tooltip.SetToolTip(zoomInBtn, Controller.ResourceProvider.GetString("res_ZoomIn"));

            //ZoomOut button tooltip
            tooltip.SetToolTip(zoomOutBtn, Controller.ResourceProvider.GetString("res_ZoomOut"));

            //Home button tooltip
            tooltip.SetToolTip(homeBtn, Controller.ResourceProvider.GetString("res_Home"));
        }

        /// <summary>
        /// Get image stream
        /// </summary>
        /// <param name="ImageResource">imagename in string datatype</param>
        /// <returns>Stream object region</returns>
        private System.IO.Stream GetImageStream(string ImageResource)
        {
            // Returns null both when there is no device package and when the package has no such
            // file; callers check for null and log again.
            System.IO.Stream stream = null;
            if (Device == null || Device.Package == null)
            {
                _Log.Error(string.Format("MultilineChart:: GetImageStream : Failed to get Image stream for image {0}. Device or Package is Null",ImageResource),LogType.FileOnly);
                return stream;
            }
            stream = Device.Package.GetFileStream(ImageResource);
            if (stream == null)
            {
                _Log.Error(string.Format("MultilineChart:: GetImageStream : Failed to get stream for image {0}.",ImageResource), LogType.FileOnly);
            }
      
            return stream;
        }

        /// <summary>
        /// Creates the initial chart and configures the chart viewer's range and viewport.
        /// </summary>
        private void InitChartViewer()
        {
            // Checked again here because this method reads MinutesToShow and ChartLimit from the
            // chart definition.
            if (Definition == null)
            {
                _Log.Error("MultilineChart::InitChartViewer : Failed to initialize chart view. Control Definition is Null", LogType.FileOnly);
                return;
            }

            ChartControlDefinition chartDefinition = Definition as ChartControlDefinition;
            if (chartDefinition == null)
            {
                _Log.Error(string.Format("MultilineChart:: InitChartViewer : Failed to typecast Control definition {0} to Chart Control definition. Chart Control Definition is Null", Definition.Name), LogType.FileOnly);
                return;
            }

            // Margins widen with the top fill limit so long y-axis labels fit: a limit of 2E6
            // gives a 90-pixel left margin, and anything above 1E14 gives 120 left and 150 right;
            // DrawChart repeats the same rule.
            int plotAreaMarginLeft = 70;
            int plotAreaMarginRight = 120;
            if (_TopFillAreaLimit > 1E14)
            {
                plotAreaMarginLeft = 120;
                plotAreaMarginRight = 150;
            }
            else if (_TopFillAreaLimit > 1E6)
            {
                plotAreaMarginLeft = 90;
            }
            // A 700 by 460 pixel placeholder chart with a legend and an empty line layer is
            // assigned until the first viewport update makes DrawChart build the real one.
            _XYChart = new XYChart(700, 460, 0xF4F4F4, 0, 0);
            _XYChart.setPlotArea(plotAreaMarginLeft, 35, _XYChart.getWidth() - plotAreaMarginRight, _XYChart.getHeight() - 100, 0xffffff, -1, -1, 0xcccccc, -16777216);
            _XYChart.setClipping(3);

            LegendBox legend = _XYChart.addLegend(55, 5, false, "Arial Bold", 8);
            if (legend == null)
            {
                _Log.Error(string.Format("MultilineChart:: InitChartViewer : Failed to initialize chart view. Legend Box is Null", Definition.DataItem), LogType.FileOnly);
                return;
            }
            legend.setBackground(-16777216);
            legend.setRoundedCorners();

            LineLayer lineLayer = _XYChart.addLineLayer2();
            if (lineLayer == null)
            {
                _Log.Error(string.Format("MultilineChart:: InitChartViewer : Failed to initialize chart view. Line Layer is Null", Definition.DataItem), LogType.FileOnly);
                return;
            }
            lineLayer.setLineWidth(2);

            // The first sample slot is stamped with the current time; OnDataItemRead then adds one
            // sample for each whole second that _NextDataTime falls behind the clock.
            _NextDataTime = DateTime.Now;

            //the x-axis covers the whole data range, the viewport shows the configured minutes
            chartViewer.setFullRange("x", 0, 10000);
            // The x full range counts samples, one per second, so the viewport width is the
            // configured seconds over 10000; e.g. MinutesToShow 10 gives 600 / 10000 = 0.06 of the
            // range.
            double secondsToShow = chartDefinition.MinutesToShow * 60;
            chartViewer.ViewPortWidth = secondsToShow / 10000d;
            chartViewer.ViewPortLeft = 0;
            // Zooming in stops at about 40 samples: 40 / 10001 is roughly 0.004 of the full range.
            chartViewer.ZoomInWidthLimit = 40d / _TimeStamps.Length;

            // Checking the pan button raises OnHandBtnCheckedChanged, which makes drag-to-scroll
            // the starting mouse mode.
            handBtn.Checked = true;
            // ChartLimit must be stored before updateViewPort below, because the DrawChart it
            // triggers calls SetChartLimit, which logs and does nothing while this is empty; only
            // "Static" and "Dynamic" change the y-axis.
            _ChartType = chartDefinition.ChartLimit;

            chartViewer.Chart = _XYChart;
            // Raises ViewPortChanged with a redraw request, so DrawChart replaces the placeholder
            // chart; afterwards the host, hidden in the markup, is shown.
            chartViewer.updateViewPort(true, false);
            WindowsFormHost1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Subscribes to the first source data item of the chart definition.
        /// </summary>
        private void SetSourceData()
        {
            if (Definition == null || Definition.Children == null)
            {
                _Log.Error(string.Format("MultilineChart :: SetSourceData : Failed to set source data. Control definition is Null", Definition.Name), LogType.FileOnly);
                return;
            }

            // Only a ChartControlDefinition child at index 0 becomes the first source; if the
            // first child is of another type the scan returns and no source is subscribed.
            foreach (var item in Definition.Children.Select((value, index) => new { value, index }))
            {
                if (item != null)
                {
                    var sourceDefinition = item.value as ChartControlDefinition;
                    if (sourceDefinition == null)
                    {
                        _Log.Error(string.Format("MultilineChart :: SetSourceData : Failed to set source data. Control definition is Null", Definition.Name), LogType.FileOnly);
                        return;
                    }
                    if (Definition.Children.Count > 0 && item.index == 0)
                    {
                        SetFirstSourceData(sourceDefinition.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the first source data item and listens to its value changes.
        /// </summary>
        /// <param name="firstSourceName">The name of the first source data item</param>
        private void SetFirstSourceData(string firstSourceName)
        {
            if (Controller == null)
            {
                _Log.Error(string.Format("Multilinechart :: SetFirstSourceData : Failed to set Source data for {0}. Controller is Null", firstSourceName), LogType.FileOnly);
                return;
            }

            // The controller returns or creates a bindable item by this name; a null or
            // non-DataItem result leaves no source subscribed and _FirstSourceDataItemValue stays
            // null.
            _FirstSourceDataItem = Controller.GetOrCreateBindableDataItem(firstSourceName) as DataItem;
            if (_FirstSourceDataItem != null)
            {
                // Value changes are cached for OnDataItemRead by
                // FirstSourceDataItemPropertyChanged; Dispose removes this handler.
                _FirstSourceDataItem.PropertyChanged += FirstSourceDataItemPropertyChanged;
            }
        }

        /// <summary>
        /// A call back function for chart viewer zooming or scrolling. If we want to extend the chart functionality (for example,
        /// adding more indicators), we can write program code here for performing the extended functionality.
        /// </summary>
        /// <param name="sender"> The source of the notification.</param>
        /// <param name="e">Extra viewport event parameters.</param>
        private void OnViewPortChanged(Object sender, WinViewPortEventArgs e)
        {
            // Keeps the window from extending past recorded data: if its right edge passes
            // _CurrentIndex/10000 it is pulled back to end there, or to 0 when there is less data
            // than the width. E.g. _CurrentIndex 1000, left 0.05, width 0.06: 0.11 > 0.1, so left
            // becomes 0.04; with _CurrentIndex 300, left becomes max(0, 0.03 - 0.06) = 0.
            chartViewer.ViewPortLeft = (chartViewer.ViewPortLeft + chartViewer.ViewPortWidth) > (_CurrentIndex/10000d)
                                           ? System.Math.Max(0, ((_CurrentIndex/10000d) - chartViewer.ViewPortWidth))
                                           : chartViewer.ViewPortLeft;
            
            // The fill boundaries follow the y-axis bounds of the chart last drawn, which
            // syncLinearAxisWithViewPort sets from the window chosen in SetYAxisLimit.
            if (_XYChart != null && _XYChart.yAxis() != null)
            {
                _BottomFillAreaLimit = _XYChart.yAxis().getMinValue();
                _TopFillAreaLimit = _XYChart.yAxis().getMaxValue();
            }

            // Only a redraw request rebuilds the chart; DrawChart creates a new XYChart from the
            // current window slice each time.
            if (e.NeedUpdateChart)
            {
                DrawChart();
            }
        }

        /// <summary>
        /// The event handler for pan button checked changed event
        /// </summary>
        /// <param name="sender">The button control</param>
        /// <param name="e">The EventArgs</param>
        private void OnHandBtnCheckedChanged(object sender, EventArgs e)
        {
            // Each radio-button handler acts only when its own button becomes checked, since
            // unchecking the previously selected button raises the same event.
            if ((sender as System.Windows.Forms.RadioButton).Checked)
            {
                //when the pan button is pressed, dragging the mouse scrolls the chart
                chartViewer.MouseUsage = WinChartMouseUsage.ScrollOnDrag;

                //when pan button is selected, the cursor will become the pan cursor
                chartViewer.ScrollCursor = Cursors.Hand;

                //we configure the chart viewer to allow horizontal zooming
                chartViewer.ZoomDirection = WinChartDirection.Horizontal;

                //we configure the chart viewer to allow horizontal scrolling
                chartViewer.ScrollDirection = WinChartDirection.Horizontal;
            }
        }

        /// <summary>
        /// The event handler for ZoomIn button checked changed event
        /// </summary>
        /// <param name="sender">The button control</param>
        /// <param name="e">The EventArgs</param>
        private void OnZoomInBtnCheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.RadioButton button = sender as System.Windows.Forms.RadioButton;
            // In zoom-in mode the mouse narrows the x range, bounded by the ZoomInWidthLimit set
            // in InitChartViewer.
            if (button != null && button.Checked)
            {
                //when zoomin(maginifier) button is clicked, chart viewer's mouse usage mode is configured to select zoom mode
                chartViewer.MouseUsage = WinChartMouseUsage.ZoomIn;

                //set the chart viewer's zoom direction in horizontal mode
                chartViewer.ZoomDirection = WinChartDirection.Horizontal;

                //we configure the chart viewer to allow horizontal scrolling
                chartViewer.ScrollDirection = WinChartDirection.Horizontal;
            }
        }

        /// <summary>
        /// The event handler for ZoomOut button checked changed event
        /// </summary>
        /// <param name="sender">The button control</param>
        /// <param name="e">The EventArgs</param>
        private void OnZoomOutBtnCheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.RadioButton button = sender as System.Windows.Forms.RadioButton;
            // Zoom-out keeps zoom and scroll horizontal, so mouse zooming never changes the y
            // window set by SetYAxisLimit.
            if (button != null && button.Checked)
            {
                //when zoom out button is clicked, chart viewer's mouse usage mode is configured to select zoom out mode
                chartViewer.MouseUsage = WinChartMouseUsage.ZoomOut;

                //set the chart viewer's zoom direction in horizontal mode
                chartViewer.ZoomDirection = WinChartDirection.Horizontal;

                //we configure the chart viewer to allow horizontal scrolling
                chartViewer.ScrollDirection = WinChartDirection.Horizontal;
            }
        }

        /// <summary>
        /// The event handler for home button checked changed event
        /// </summary>
        /// <param name="sender">The button control</param>
        /// <param name="e">The EventArgs</param>
        private void OnHomeBtnCheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.RadioButton button = sender as System.Windows.Forms.RadioButton;
            if (button != null && button.Checked)
            {
                // The home button returns the mouse to the default mode and jumps back to the
                // configured period ending at the latest data.
                chartViewer.MouseUsage = WinChartMouseUsage.Default;

                ChartControlDefinition chartDefinition = Definition as ChartControlDefinition;           
                //chart viewer configured to the defined minute ViewPortWidth
                double minToSec = chartDefinition.MinutesToShow * 60;
                
                // Restores the configured width, e.g. 10 minutes gives 0.06, then places the
                // window at the far right of the full range; the next OnViewPortChanged pulls it
                // back so it ends at _CurrentIndex.
                chartViewer.ViewPortWidth = minToSec / 10000d;

                //chart viewer's viewport configured to the right most
                chartViewer.ViewPortLeft = 1 - chartViewer.ViewPortWidth;

                // Uses the same Floor/Ceiling mapping as DrawChart: left 0.94 and width 0.06 cover
                // x 9400 to 10000, giving startIndex 9400 and 601 points.
                int startIndex = (int)System.Math.Floor(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft));
                int noOfPoints = (int)System.Math.Ceiling(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft + chartViewer.ViewPortWidth)) - startIndex + 1;

                //to prepare the dataset of viewport
                DateTime[] tempViewPortTimeStamps = (DateTime[])Chart.arraySlice(_TimeStamps, startIndex, noOfPoints);
                double[] tempViewPortDataSeriesA = (double[])Chart.arraySlice(_DataSeriesA, startIndex, noOfPoints);

                // The end time is the start plus one second per point after the first, at least
                // one second; 601 points give a 600-second span for the date scale.
                _StartTime = tempViewPortTimeStamps[0];
                _EndTime = tempViewPortTimeStamps[0].AddMilliseconds(1000 * System.Math.Max(1, (tempViewPortTimeStamps.Length - 1)));

                //x-axis date scale set to the viewport time range
                _XYChart.xAxis().setDateScale2(_StartTime, _EndTime, _LabelList);

                //restore the y-axis limits
                SetYAxisLimit(_YAxisLowerLimit, _YAxisUpperLimit);

                // Running the read path stores any due samples and calls updateViewPort, whose
                // ViewPortChanged clamps the window to recorded data and redraws the chart.
                OnDataItemRead();
            }
        }

        /// <summary>
        /// The event handler for mouse up event
        /// </summary>
        /// <param name="sender">The chart viewer control</param>
        /// <param name="e">The EventArgs</param>
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // Acts only after DrawChart has built a chart and its window slices; before the first
            // draw the handler does nothing.
            if (_XYChart == null || _ViewPortDataSeriesA == null || _ViewPortTimeStamps == null)
            {
                return;
            }
            // The shading boundaries are re-read from the current y-axis bounds, and two area
            // layers are added to the chart object currently held in _XYChart.
            _BottomFillAreaLimit = _XYChart.yAxis().getMinValue();
            _TopFillAreaLimit = _XYChart.yAxis().getMaxValue();
            //created a variable for ChartControlDefinition to identify the backgroundcolor
            ChartControlDefinition definition = Definition as ChartControlDefinition;
            if (definition == null)
            {
                _Log.Error("MultiLineChart :: OnMouseUp : Failed to fire MouseUp Event. Failed to typecast to ChartControlDefinition from Control Definition", LogType.FileOnly);
                return;
            }
            int backColorBottom = -1;
            if (!string.IsNullOrEmpty(definition.BackColor))
            {
                // BackColor is read as plain hex digits, e.g. "FF0000" gives 16711680; text that
                // is not hex makes int.Parse throw, and an empty value leaves -1.
                backColorBottom = int.Parse(definition.BackColor, NumberStyles.HexNumber);
            }
            // The bottom layer colors the area under the value series with the back color below
            // the bottom limit and -16777216 above it; the top layer reverses this around the top
            // limit, so the back color marks values beyond either limit.
            _BottomFill = _XYChart.addAreaLayer(_ViewPortDataSeriesA, _XYChart.yZoneColor(_BottomFillAreaLimit, backColorBottom, -16777216));
            _BottomFill.setXData(_ViewPortTimeStamps);
            _BottomFill.setBorderColor(-16777216);
            _TopFill = _XYChart.addAreaLayer(_ViewPortDataSeriesA, _XYChart.yZoneColor(_TopFillAreaLimit, -16777216, backColorBottom));
            _TopFill.setXData(_ViewPortTimeStamps);
            _TopFill.setBorderColor(-16777216);
            _XYChart.yAxis().setRounding(false, false);            
        }

        /// <summary>
        /// The event handler for mouse move event
        /// </summary>
        /// <param name="sender">The chart viewer control</param>
        /// <param name="e">The EventArgs</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Every mouse move rebuilds the chart, so the fill boundaries follow the current
            // y-axis bounds while the user drags or zooms.
            if ((_XYChart != null ) && (_XYChart.yAxis() != null))
            {
                _BottomFillAreaLimit = _XYChart.yAxis().getMinValue();
                _TopFillAreaLimit = _XYChart.yAxis().getMaxValue();
                DrawChart();
            }
        }
        /// <summary>
        /// DataContextChanged Event.
        /// This event should be resetting the currentindex value to 0,clears all the dataSeries and timestamps.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Passed the DependencyPropertyChangedEventArgs argument as Parameter</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //reset the data series, the time stamps and the current index
            if (_DataSeriesA != null)
            {
                // Only the first _CurrentIndex slots are cleared: value slots past the index are
                // never written before the index reaches them, and once the buffers are full the
                // index equals their length.
                System.Array.Clear(_DataSeriesA, 0, _CurrentIndex);
            }
            if (_DataSeriesB != null)
            {
                System.Array.Clear(_DataSeriesB, 0, _CurrentIndex);
            }
            if (_DataSeriesC != null)
            {
                System.Array.Clear(_DataSeriesC, 0, _CurrentIndex);
            }
            if (_DataSeriesD != null)
            {
                System.Array.Clear(_DataSeriesD, 0, _CurrentIndex);
            }
            if (_TimeStamps !=  null)
            {
                System.Array.Clear(_TimeStamps, 0, _CurrentIndex);
            }

            // Restarting at 0 makes the next OnDataItemRead write the first slot again;
            // _NextDataTime is left as it is here, unlike the offline and time-change handlers.
            _CurrentIndex = 0;

            _IsInitialized = false;
            // With the flag false DrawChart omits the first source line until the source reports a
            // new value.
            _IsFirstValueRead = false;

        }

        /// <summary>
        /// Updates the chart data when the data item is read.
        /// One sample is added per elapsed second up to the current time; once the data series are full,
        /// the existing values are shifted.
        /// </summary>              
        protected override void OnDataItemRead()
        {
            // Catch-up loop: one pass per whole second that _NextDataTime lags the clock, each
            // storing the same latest values with timestamps one second apart; e.g. a slot time
            // 3.5 s in the past gives four passes, stopping when the slot time is 0.5 s ahead.
            var definition = Definition as ChartControlDefinition;  //created a variable to access the ChartControlDefinition datatype
            while (definition != null && _NextDataTime < DateTime.Now)
            {
                // Fill phase: while slots remain, every sample needs the main value, both limit
                // values and the first source value to parse as doubles.
                if (_CurrentIndex < _DataSize && DataItem != null && DataItem.DeviceValue != null && DataItem.Definition != null)
                {
                    // A parse failure returns without advancing _NextDataTime and without
                    // updateViewPort, so the same slot is tried again on the next read.
                    if (!double.TryParse(DataItem.DeviceValue.ToString(), out _DataValue))
                    {
                        _Log.Error(string.Format("MultilineChart::OnDataItemRead: Data Timer event failed. DataItem {0} value {1} is not able to convert to double type", DataItem.Name, DataItem.DeviceValue), LogType.FileOnly);
                        return;
                    }
                    if (LowerLimitDataItemValue == null || !double.TryParse(LowerLimitDataItemValue.ToString(), out _LowerLimit))
                    {
                        _Log.Error(string.Format("MultilineChart::OnDataItemRead: Data Timer event failed. DataItem {0} value {1} is not able to convert to double type", DataItem.Name, LowerLimitDataItemValue), LogType.FileOnly);
                        return;
                    }
                    if (UpperLimitDataItemValue == null || !double.TryParse(UpperLimitDataItemValue.ToString(), out _UpperLimit))
                    {
                        _Log.Error(string.Format("MultilineChart::OnDataItemRead: Data Timer event failed. DataItem {0} value {1} is not able to convert to double type", DataItem.Name, UpperLimitDataItemValue), LogType.FileOnly);
                        return;
                    }
                    if (FirstSourceDataItemValue == null || !double.TryParse(FirstSourceDataItemValue.ToString(), out _FirstValue))
                    {
                        _Log.Error(string.Format("MultilineChart::OnDataItemRead: Data Timer event failed. DataItem {0} value {1} is not able to convert to double type", DataItem.Name, FirstSourceDataItemValue), LogType.FileOnly);
                        return;
                    }

                    // Series A holds the measured value, B the upper limit, C the lower limit and
                    // D the first source value; all share _CurrentIndex with _TimeStamps.
                    _DataSeriesA[_CurrentIndex] = _DataValue;
                    _DataSeriesC[_CurrentIndex] = _LowerLimit;
                    _DataSeriesB[_CurrentIndex] = _UpperLimit;
                    _DataSeriesD[_CurrentIndex] = _FirstValue;
                    _Log.Debug("MultilineChart :: OnDataItemRead : Current value for " + DataItem.Definition.Name + " : " + _DigitalValue, LogType.FileOnly);
                    // The slot time rather than the read time is stored, so points stay exactly
                    // one second apart even when several are written in one call.
                    _TimeStamps[_CurrentIndex] = _NextDataTime;

                    //To Update the chart horizontal scroll bars and zooming to data arrival
                    if (_CurrentIndex - 1 == System.Math.Ceiling(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft + chartViewer.ViewPortWidth)))
                    {
                        // Auto-follow: if the window's right edge sat on the previous last sample,
                        // it moves right to end at the new one; a window the user scrolled back is
                        // left alone. E.g. width 0.06 and _CurrentIndex 1001 give left 0.1001 -
                        // 0.06 = 0.0401.
                        chartViewer.ViewPortLeft = _CurrentIndex / 10000d - chartViewer.ViewPortWidth;
                    }
                    // After slot 10000 the index reaches 10001, which sends every later pass to
                    // the shifting branch.
                    _CurrentIndex += 1;
                }
                else
                {
                    // shifting dataseries values.
                    if (DataItem != null && DataItem.DeviceValue != null && DataItem.Definition != null)
                    {
                        // Once full, each pass drops the oldest sample and appends at the end,
                        // moving all 10001 entries of each array while _CurrentIndex stays at
                        // 10001.
                        if (!double.TryParse(DataItem.DeviceValue.ToString(), out _DataValue))
                        {
                            _Log.Error(string.Format("MultilineChart::OnDataItemRead: Data Timer event failed. DataItem {0} value {1} is not able to convert to double type", DataItem.Name, DataItem.DeviceValue), LogType.FileOnly);
                            return;
                        }
                        if (LowerLimitDataItemValue == null || !double.TryParse(LowerLimitDataItemValue.ToString(), out _LowerLimit)
                            || UpperLimitDataItemValue == null || !double.TryParse(UpperLimitDataItemValue.ToString(), out _UpperLimit)
                            || FirstSourceDataItemValue == null || !double.TryParse(FirstSourceDataItemValue.ToString(), out _FirstValue))
                        {
                            _Log.Error(string.Format("MultilineChart::OnDataItemRead: Data Timer event failed. DataItem {0} limit or source value is not able to convert to double type", DataItem.Name), LogType.FileOnly);
                            return;
                        }
                        ShiftYAxisDataPoints(_DataSeriesA, _DataValue);
                        // The limit and source values are parsed again as in the fill phase; the
                        // timestamps shift in step so indices stay aligned.
                        ShiftYAxisDataPoints(_DataSeriesC, _LowerLimit);                    
                        ShiftYAxisDataPoints(_DataSeriesB, _UpperLimit);
                        ShiftYAxisDataPoints(_DataSeriesD, _FirstValue);
                        ShiftXAxisDataPoints(_TimeStamps, _NextDataTime);
                    }
                }

                // Advances the slot time by exactly one second regardless of when the read
                // happened.
                _NextDataTime = _NextDataTime.AddMilliseconds(1000);
            }

            // Reached after every read that did not fail parsing, even when no sample was due, and
            // triggers OnViewPortChanged and a redraw.
            chartViewer.updateViewPort(true, false);
        }

        /// <summary>
        /// When the SystemEvents Time Changed happens, clears the CurrentIndex value and 
        /// clear the timestamps and dataseries
        /// </summary>
        /// <param name="sender">sender oject</param>
        /// <param name="e">passed the eventargs value</param>
        private void SystemEventsTimeChanged(object sender, EventArgs e)
        {
            // Samples are stamped by stepping _NextDataTime from the clock, so a clock change
            // would leave it far ahead or far behind; the buffers are emptied and stepping
            // restarts from the new current time.
            Array.Clear(_DataSeriesA, 0, _CurrentIndex);
            Array.Clear(_DataSeriesB, 0, _CurrentIndex);
            Array.Clear(_DataSeriesC, 0, _CurrentIndex);
            Array.Clear(_DataSeriesD, 0, _CurrentIndex);
            Array.Clear(_TimeStamps, 0, _CurrentIndex);
            _CurrentIndex = 0;
            _IsFirstValueRead = false;

            //When the system time is changed, updateViewPort may fail on stale cached data,
            //so the cached culture data is cleared
            CultureInfo.CurrentCulture.ClearCachedData();
            //Clearing the time zone cache is required to refresh the local time.
            TimeZoneInfo.ClearCachedData();
            _NextDataTime = DateTime.Now;
        }

        /// <summary>
        /// Raised when the lower limit dataitem is updated
        /// </summary>
        /// <param name="sender">DataItem in-terms of object datatype</param>
        /// <param name="e">Property changed/notify event arguments</param>
        protected override void LowerLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes matter. The base handler runs first; off the UI thread the whole
            // override, base call included, is queued to run again on the dispatcher.
            if (e.PropertyName == "Value")
            {
                base.LowerLimitDataItemPropertyChanged(sender, e);
                if (Dispatcher.CheckAccess())
                {
                    // Recomputes the y-axis range on the UI thread with the new limit value.
                    SetChartLimit();
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() => LowerLimitDataItemPropertyChanged(sender, e)));
                }
            }
        }
        /// <summary>
        /// This method sets the ChartLimit
        /// </summary>
        private void SetChartLimit()
        {
            // _ChartType comes from the definition's ChartLimit in InitChartViewer; until then,
            // and for any value other than Static or Dynamic, the y-axis range stays unchanged.
            if (string.IsNullOrEmpty(_ChartType))
            {
                _Log.Error("MultilineChart::SetChartLimit : Failed to set chart limit. Chart Limit is Null or Empty",LogType.FileOnly);
                return;
            }

            switch (_ChartType)
            {
                case "Static":
                    DrawStaticChart();
                    break;
                case "Dynamic":
                    DrawDynamicChart();
                    break;
            }
        }

        /// <summary>
        /// Raised when the Upper limit dataitem is updated
        /// </summary>
        /// <param name="sender">DataItem in-terms of object datatype</param>
        /// <param name="e">Property changed/notify event arguments</param>
        protected override void UpperLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors LowerLimitDataItemPropertyChanged for the upper limit item, with the same
            // base call and dispatcher hop.
            if (e.PropertyName == "Value")
            {
                base.UpperLimitDataItemPropertyChanged(sender, e);
                if (Dispatcher.CheckAccess())
                {
                    SetChartLimit();
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() => UpperLimitDataItemPropertyChanged(sender, e)));
                }
            }
        }

        /// <summary>
        /// First Souce DataItem Property Changed event
        /// This method is raised when the first source dataitem is updated
        /// </summary>
        /// <param name="sender">First Souce DataItem in-terms of object type</param>
        /// <param name="e">Property changed identifiers</param>
        private void FirstSourceDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Caches the latest value on the UI thread; OnDataItemRead, not this handler, writes
            // it into series D.
            if (e.PropertyName == "Value")
            {
                if (Dispatcher.CheckAccess())
                {
                    var firstSourceDataItem = sender as DataItem;
                    if (firstSourceDataItem != null)
                    {
                        // Setting the flag lets DrawChart add the first source line; the offline,
                        // time-change and data-context handlers and Dispose clear it again.
                        _IsFirstValueRead = true;
                        _FirstSourceDataItemValue = firstSourceDataItem.Value;
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() => FirstSourceDataItemPropertyChanged(sender, e)));
                }
            }
        }

        /// <summary>
        /// Get the Upperlimit And lowerlimit dataitem values for dynamic drawing.
        /// </summary>
        private void DrawDynamicChart()
        {
            // The flag is set before any check, so DrawChart stops calling SetChartLimit even when
            // the limits below cannot be resolved; later changes arrive through the limit property
            // handlers.
            _LimitInitialized = true;
            if (Controller == null || Controller.Device == null || Definition == null)
            {
                _Log.Error("MultilineChart::DrawDynamicChart : Failed to set chart limit for variable {0}. Controller or Device is Null", LogType.FileOnly);
                return;
            }
            _LowerLimitItemName = (Definition as ChartControlDefinition).LowerLimit;
            _UpperLimitItemName = (Definition as ChartControlDefinition).UpperLimit;

            //to identify the upper limit and lower limit dataitems are not null
            WriteSpecifier lowerLimitItemValue = Controller.GetItemValue(_LowerLimitItemName);
            // Both limit items must return a value, and both values must be non-null, before
            // anything changes.
            WriteSpecifier upperLimitItemValue = Controller.GetItemValue(_UpperLimitItemName);
            if (lowerLimitItemValue != null && upperLimitItemValue != null)
            {
                var lowerLimitValue = lowerLimitItemValue.GetValue();
                var upperLimitValue = upperLimitItemValue.GetValue();
                if (lowerLimitValue != null && upperLimitValue != null)
                {
                    double lowerLimitDataValue;
                    double upperLimitDataValue = 0;

                    if (!double.TryParse(lowerLimitValue.ToString(), out lowerLimitDataValue))
                    {
                        _Log.Error(String.Format("MultilineChart::DrawDynamicChart: Failed to set chart limit. Chart Definition {0} lowerlimit value is not able to convert to double type", Definition.DataItem), LogType.FileOnly);
                        return;
                    }
                    if (!double.TryParse(upperLimitValue.ToString(), out upperLimitDataValue))
                    {
                        _Log.Error(String.Format("MultilineChart::DrawDynamicChart: Failed to set chart limit. Chart Definition {0} upperlimit value is not able to convert to double type", Definition.DataItem), LogType.FileOnly);
                        return;
                    }

                    // Dynamic range: the lower bound is the lower limit times -0.2 and the upper
                    // bound the upper limit times 1.2, e.g. limits 10 and 50 give -2 and 60.
                    var lowerLimit = lowerLimitDataValue * -0.2;
                    var upperLimit = upperLimitDataValue * 1.2;
                    // An empty, inverted or infinite range falls back to -20..120: limits 0 and 0
                    // give 0 >= 0, and limits -100 and 10 give 20 >= 12.
                    if (lowerLimit >= upperLimit || double.IsInfinity(lowerLimit) || double.IsInfinity(upperLimit))
                    {
                        _YAxisLowerLimit = -20;
                        _BottomFillAreaLimit = -20;
                        _YAxisUpperLimit = 120;
                        _TopFillAreaLimit = 120;
                        SetYAxisLimit(-20,120);
                    }
                    else
                    {
                        _YAxisLowerLimit = lowerLimit;
                        _BottomFillAreaLimit = lowerLimit;
                        _YAxisUpperLimit = upperLimit;
                        _TopFillAreaLimit = upperLimit;
                        // Reapplying only on change avoids a redundant updateViewPort and redraw
                        // for each notification with the same limits; the fallback branch above
                        // always reapplies.
                        if (_OldYAxisLowerLimit != _YAxisLowerLimit || _OldYAxisUpperLimit != _YAxisUpperLimit)
                        {
                            SetYAxisLimit(_YAxisLowerLimit, _YAxisUpperLimit);
                            _OldYAxisLowerLimit = _YAxisLowerLimit;
                            _OldYAxisUpperLimit = _YAxisUpperLimit;
                        }                       
                    }
                }
            }
        }

        /// <summary>
        /// Method to draw a static chart
        /// </summary>
        private void DrawStaticChart()
        {
            // Static limits are the definition's text parsed as float and used as exact y-axis
            // bounds without padding; single-precision parsing can round them slightly before they
            // are stored as doubles.
            float upperLimitValue = 0;
            float lowerLimitValue = 0;

            if (Definition == null || !float.TryParse((Definition as ChartControlDefinition).LowerLimit, out lowerLimitValue))
            {
                _Log.Error(String.Format("MultilineChart::DrawStaticChart: Failed to set chart limit. Chart Definition {0} lowerlimit value is not able to convert to float type", Definition.DataItem), LogType.FileOnly);
                return;
            }
            if (Definition == null || !float.TryParse((Definition as ChartControlDefinition).UpperLimit, out upperLimitValue))
            {
                _Log.Error(String.Format("MultilineChart::DrawStaticChart: Failed to set chart limit. Chart Definition {0} upperlimit value is not able to convert to float type", Definition.DataItem), LogType.FileOnly);
                return;
            }

            _YAxisLowerLimit = lowerLimitValue;
            _BottomFillAreaLimit = lowerLimitValue;
            _YAxisUpperLimit = upperLimitValue;
            _TopFillAreaLimit = upperLimitValue;

            SetYAxisLimit(_YAxisLowerLimit, _YAxisUpperLimit);
            // The flag is set only after both limits parsed, so DrawChart keeps calling
            // SetChartLimit on each draw while the definition text does not parse.
            _LimitInitialized = true;
        }

        /// <summary>
        /// Changing the y-axis limit for the widget.
        /// </summary>
        /// <param name="lowerLimit">The lower limit value.</param>
        /// <param name="upperLimit">The Upper limit value.</param>
        private void SetYAxisLimit(double lowerLimit, double upperLimit)
        {
            if (chartViewer == null)
            {
                _Log.Error("MultilineChart::SetYAxisLimit : Failed to set Y-Axis limit. Chart Viewer is Null", LogType.FileOnly);
                return;
            }
            // _DigitalValue widens the padding of the y full range; NaN or infinity is treated as
            // 0.
            _DigitalValue = double.IsNaN(_DigitalValue) || double.IsInfinity(_DigitalValue) ? 0 : _DigitalValue;

            // The y full range is padded around the limits so the window can sit inside it; with
            // _DigitalValue 0 the else branch applies, and limits -20 and 120 give a full range of
            // -520 to 620.
            if ((_DigitalValue < 0 && lowerLimit < 0) || (_DigitalValue < 0 && upperLimit > 0))
            {
                chartViewer.setFullRange("y", lowerLimit + (_DigitalValue - 500), upperLimit - (_DigitalValue - 500));
            }
            else
            {
                chartViewer.setFullRange("y", lowerLimit - (_DigitalValue + 500), upperLimit + (_DigitalValue + 500));
            }

            // ViewPortTop and ViewPortHeight count from the top, hence 1 minus the value's
            // position; on the -520..620 range, 120 lies 640/1140 ≈ 0.561 up, giving top ≈ 0.439,
            // and -20 lies 500/1140 ≈ 0.439 up, giving height ≈ 0.123.
            chartViewer.ViewPortTop = 1 - chartViewer.getViewPortAtValue("y", upperLimit);
            chartViewer.ViewPortHeight = 1 - chartViewer.getViewPortAtValue("y", lowerLimit) - chartViewer.ViewPortTop;
            // Raises ViewPortChanged, so DrawChart redraws and syncLinearAxisWithViewPort maps
            // this window onto the y-axis.
            chartViewer.updateViewPort(true, false);
        }

        /// <summary>
        /// Y-axis DataPoints are shifting.
        /// </summary>
        /// <param name="data">The Dataset.</param>
        /// <param name="newValue">The new added value.</param>
        private void ShiftYAxisDataPoints(double[] data, double newValue)
        {
            // Drops element 0 and appends newValue at the end, e.g. {1,2,3} with 4 becomes
            // {2,3,4}; a full 10001-slot buffer costs 10000 moves per call.
            for (int i = 1; i < data.Length; i++)
            {
                data[i - 1] = data[i];
            }
            data[data.Length - 1] = newValue;
        }

        /// <summary>
        /// X-axis DataPoints are shifting.
        /// </summary>
        /// <param name="data">The Dataset.</param>
        /// <param name="newValue">The new added value.</param>
        private void ShiftXAxisDataPoints(DateTime[] data, DateTime newValue)
        {
            // Same shift as ShiftYAxisDataPoints applied to timestamps, keeping them aligned with
            // the value series.
            for (int i = 1; i < data.Length; i++)
            {
                data[i - 1] = data[i];
            }
            data[data.Length - 1] = newValue;
        }

        /// <summary>
        /// The method cleared the data set
        /// </summary>
        private void ClearDataSeries()
        {
            // Called on a unit change: only the value series are cleared and the index reset, so
            // timestamps keep their old values until overwritten.
            if (_DataSeriesA != null)
            {
                Array.Clear(_DataSeriesA, 0, _CurrentIndex);
            }
            if (_DataSeriesB != null)
            {
                Array.Clear(_DataSeriesB, 0, _CurrentIndex);
            }
            if (_DataSeriesC != null)
            {
                Array.Clear(_DataSeriesC, 0, _CurrentIndex);
            }
            if (_DataSeriesD != null)
            {
                Array.Clear(_DataSeriesD, 0, _CurrentIndex);
            }
            _CurrentIndex = 0;

        }

        #region Write data Dataitem

        /// <summary>
        /// Draw the array data using XYChart
        /// </summary>
        private void DrawChart()
        {
            if (Definition == null)
            {
                _Log.Error("MultiLineChart::DrawChart : Failed to draw chart. Control Definition is Null",LogType.FileOnly);
                return;
            }
            var definition = Definition as ChartControlDefinition;
            // Limits are set on the first draw if no limit notification has set them yet;
            // DrawStaticChart or DrawDynamicChart mark them as set.
            if ((definition != null) && !_LimitInitialized)
            {
                SetChartLimit();
            }

            // Window fractions map to sample indices on the 0..10000 x range: left 0.04 and width
            // 0.06 cover x 400 to 1000, giving startIndex 400 and 601 points.
            int startIndex = (int)System.Math.Floor(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft));
            int noOfPoints = (int)System.Math.Ceiling(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft + chartViewer.ViewPortWidth)) - startIndex + 1;

            // The slices are kept in fields so OnMouseUp can add area layers from the same data
            // later.
            _ViewPortTimeStamps = (DateTime[])Chart.arraySlice(_TimeStamps, startIndex, noOfPoints);
            _ViewPortDataSeriesA = (double[])Chart.arraySlice(_DataSeriesA, startIndex, noOfPoints);
            _ViewPortDataSeriesB = (double[])Chart.arraySlice(_DataSeriesB, startIndex, noOfPoints);

            if (_CurrentIndex < noOfPoints)
            {
                _ViewPortDataSeriesB = (double[])Chart.arraySlice(_DataSeriesB, startIndex, _CurrentIndex);
                _ViewPortDataSeriesC = (double[])Chart.arraySlice(_DataSeriesC, startIndex, _CurrentIndex);
                _ViewPortDataSeriesD = (double[])Chart.arraySlice(_DataSeriesD, startIndex, _CurrentIndex);
            }

            _ViewPortDataSeriesC = (double[])Chart.arraySlice(_DataSeriesC, startIndex, noOfPoints);
            _ViewPortDataSeriesD = (double[])Chart.arraySlice(_DataSeriesD, startIndex, noOfPoints);


            // Same margin rule as InitChartViewer, using the current top fill limit.
            int plotAreaMarginLeft = 70;
            int plotAreaMarginRight = 120;
            if (_TopFillAreaLimit > 1E14)
            {
                plotAreaMarginLeft = 120;
                plotAreaMarginRight = 150;
            }
            else if (_TopFillAreaLimit > 1E6)
            {
                plotAreaMarginLeft = 90;
            }
            // The chart is rebuilt from scratch on every draw, so every layer, legend and axis
            // setting below is added again each time.
            _XYChart = new XYChart(700, 460, 0xF4F4F4, 0, 0);
            _XYChart.setPlotArea(plotAreaMarginLeft, 40, _XYChart.getWidth() - plotAreaMarginRight, _XYChart.getHeight() - 90, 0xffffff, -1, -1, 0xcccccc, -16777216);

            //At the bottom of the yAxis scale, the line layer is hidden under an area layer. We need to use clipping mode so that
            //the line layer will not visually go beyond the plot area.

            _XYChart.setClipping(3);

            // The parsed back color serves both for the out-of-limit shading and as the color of
            // the main value line.
            int backColorBottom = -1;
            if (!string.IsNullOrEmpty(definition.BackColor))
            {
                backColorBottom = int.Parse(definition.BackColor, NumberStyles.HexNumber);
            }
            if (!string.IsNullOrEmpty(definition.Color))
            {
                int.Parse(definition.Color, NumberStyles.HexNumber);
            }

            // Both area layers use the main series, so shading follows the measured value wherever
            // it crosses the bottom or top limit, with the zone colors described in OnMouseUp.
            _BottomFill = _XYChart.addAreaLayer(_ViewPortDataSeriesA, _XYChart.yZoneColor(_BottomFillAreaLimit, backColorBottom, -16777216));
            if (_BottomFill == null)
            {
                _Log.Error(string.Format("MultiLineChart:: DrawChart : Failed to draw chart. Bottom Area Layer is Null", Definition.DataItem), LogType.FileOnly);
                return;
            }
            _BottomFill.setXData(_ViewPortTimeStamps);
            _BottomFill.setBorderColor(-16777216);

            _TopFill = _XYChart.addAreaLayer(_ViewPortDataSeriesA, _XYChart.yZoneColor(_TopFillAreaLimit, -16777216, backColorBottom));
            if (_TopFill == null)
            {
                _Log.Error(string.Format("MultiLineChart:: DrawChart : Failed to draw chart. Top Area Layer is Null", Definition.DataItem), LogType.FileOnly);
                return;
            }
            _TopFill.setXData(_ViewPortTimeStamps);
            _TopFill.setBorderColor(-16777216);

            // Rounding is turned off so the y-axis ends exactly at the window bounds instead of at
            // rounded tick values.
            _XYChart.yAxis().setRounding(false, false);

            // The legend lists the main series and, when drawn, the first source under their
            // translated labels.
            LegendBox legend = _XYChart.addLegend(55, 5, false, "Arial", 8);
            if (legend == null)
            {
                _Log.Error(string.Format("MultiLineChart:: DrawChart : Failed to draw chart. Legend Box is Null", Definition.DataItem), LogType.FileOnly);
                return;
            }
            legend.setBackground(-16777216);
            legend.setRoundedCorners();

            _Layer = _XYChart.addLineLayer2();
            if (_Layer == null)
            {
                _Log.Error(string.Format("MultiLineChart:: DrawChart : Failed to draw chart. Line Layer is Null", Definition.DataItem), LogType.FileOnly);
                return;
            }
            _Layer.setLineWidth(2);
            // The line datasets share the window timestamps as x values, so they line up with the
            // area layers.
            _Layer.setXData(_ViewPortTimeStamps);
            // Without a resource provider this returns before the new chart is assigned, so the
            // viewer keeps showing the previous chart.
            if (Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error(string.Format("MultiLineChart:: DrawChart : Failed to draw chart for Controller {0}. Controller or Resource Provider isNull", Controller != null ? Controller.Name : null), LogType.FileOnly);
                return;
            }

            // The main series is drawn in the back color with a label translated through the
            // resource provider.
            _Layer.addDataSet(_ViewPortDataSeriesA, backColorBottom, Controller.ResourceProvider.GetString("gasConcentration_label"));

            // The first source line appears only after its item has reported a value; every chart
            // child gets Visible from its color and IncludeIf check, but only the child at index 0
            // can be plotted.
            if (_IsFirstValueRead && Definition != null && Definition.Children != null)
            {
                foreach (var item in Definition.Children.Select((value, index) => new { value, index }))
                {
                    if (item != null)
                    {
                        var firstSourceDefinition = item.value as ChartControlDefinition;
                        if (firstSourceDefinition != null)
                        {
                            // A child is included when it names no feature, or when the device
                            // reports that feature enabled.
                            var includeCondition = string.IsNullOrEmpty(firstSourceDefinition.IncludeIf) || Device.IsFeatureEnabled(firstSourceDefinition.IncludeIf);
                            var firstSourceColor = -1;
                            if (!string.IsNullOrEmpty(firstSourceDefinition.Color) && includeCondition)
                            {
                                firstSourceDefinition.Visible = true;
                                // The color is plain hex, as for BackColor; text that is not hex
                                // makes int.Parse throw.
                                firstSourceColor = int.Parse(firstSourceDefinition.Color, NumberStyles.HexNumber);
                            }
                            else
                            {
                                firstSourceDefinition.Visible = false;
                            }
                            if (item.index == 0 && firstSourceColor != -1)
                            {
                                // Only index 0 with a parsed color adds a line, plotting series D
                                // in that color under its translated label.
                                _Layer.addDataSet(_ViewPortDataSeriesD, firstSourceColor, Controller.ResourceProvider.GetString(firstSourceDefinition.Label));
                            }
                        }
                    }
                }
            }
            // The y-axis title is the unit text from the base control; the x-axis title is a
            // translated resource.
            _XYChart.yAxis().setTitle(UnitText, "Arial Bold", 10);
            _XYChart.xAxis().setTitle(Controller.ResourceProvider.GetString("res_TimeSec"), "Arial Bold", 10);
            // Tick density sets roughly 45 pixels between x-axis ticks.
            _XYChart.xAxis().setTickDensity(45);

            // The window span is one second per point after the first, at least one second; 601
            // points cover 600 seconds.
            _StartTime = _ViewPortTimeStamps[0];
            _EndTime = _ViewPortTimeStamps[0].AddMilliseconds(1000 * System.Math.Max(1, (_ViewPortTimeStamps.Length - 1)));

            // Eleven labels are first placed at one-minute steps, start to start + 600 s, which
            // fits exactly when the window spans ten minutes.
            for (int i = 0; i < 11; i++)
            {
                if (i == 0)
                {
                    _LabelList[i] = _StartTime.AddSeconds(1 * i).ToString("HH:mm:ss");
                }
                else
                {
                    _LabelList[i] = _StartTime.AddSeconds(60 * i).ToString("HH:mm:ss");
                }
            }

            // If the last label misses the window end, labels are respaced in whole seconds; e.g.
            // a 120-point window spans 119 s, giving 119 / 10 = 11 s steps and labels from +0 to
            // +110 s. The span is always whole seconds, so parsing TotalSeconds as int succeeds.
            if ((_EndTime.ToString("HH:mm:ss") != _LabelList[_LabelList.Length - 1]))
            {
                TimeSpan diff = _EndTime.Subtract(_StartTime);
                int incrementalTime = (int.Parse(diff.TotalSeconds.ToString())) / (_LabelList.Length - 1);
                for (int i = 0; i < 11; i++)
                {
                    if (i == 0)
                    {
                        _LabelList[i] = _StartTime.AddSeconds(1 * i).ToString("HH:mm:ss");
                    }
                    else
                    {
                        _LabelList[i] = _StartTime.AddSeconds(incrementalTime * i).ToString("HH:mm:ss");
                    }
                }
            }

            // With no recorded samples the date scale is not set, since all timestamps are still
            // default values.
            if (_CurrentIndex > 0)
            {
                _XYChart.xAxis().setDateScale2(_StartTime, _EndTime, _LabelList);
                _XYChart.xAxis().setLabelFormat("{value|hh:mm:ss}");
                _XYChart.xAxis().setLabelStyle("Arial", 8, 0x000000, 20);
            }
            // The y-axis takes its range from the window set in SetYAxisLimit; rounding is turned
            // off again after syncing so the bounds stay exact.
            chartViewer.syncLinearAxisWithViewPort("y", _XYChart.yAxis());
            _XYChart.yAxis().setRounding(false, false);
            // Assigning the chart displays it; OnMouseUp and OnMouseMove later read this chart's
            // y-axis bounds.
            chartViewer.Chart = _XYChart;

            // The first unit value seen is remembered once; _UnitCount keeps it from being
            // captured again.
            if (UnitDataItem != null && UnitDataItem.DeviceValue != null && _UnitCount == 0)
            {
                _OldUnit = UnitDataItem.DeviceValue.ToString();
                _UnitCount++;
            }
            // A later change of unit clears the value series and restarts at index 0, so values
            // recorded in different units are never shown together.
            if (!string.IsNullOrEmpty(_OldUnit) && UnitDataItem != null && UnitDataItem.DeviceValue != null &&
                _OldUnit != UnitDataItem.DeviceValue.ToString())
            {
                ClearDataSeries();
                _OldUnit = UnitDataItem.DeviceValue.ToString();
            }
        }
        #endregion

        /// <summary>
        /// method to Dispose the Obejcts
        /// </summary>
        /// <param name="disposable">to identify its disposable element</param>
        protected override void Dispose(bool disposable)
        {
            // Base disposal runs first; when disposing managed state, each event subscription is
            // removed before its object is released.
            base.Dispose(disposable);
            if (disposable)
            {
                if (chartViewer != null)
                {
                    // Viewer events are detached before Dispose, so no mouse or viewport handler
                    // runs against a disposed viewer.
                    chartViewer.MouseUp -= OnMouseUp;
                    chartViewer.MouseMove -= OnMouseMove;
                    chartViewer.ViewPortChanged -= OnViewPortChanged;
                    chartViewer.Dispose();
                    chartViewer.Chart = null;
                }
                if (_FirstSourceDataItem != null)
                {
                    // Removing this handler keeps the bound source item's PropertyChanged event
                    // from holding a reference to this chart.
                    _FirstSourceDataItem.PropertyChanged -= FirstSourceDataItemPropertyChanged;
                }
                _XYChart = null;
                if (handBtn != null && handBtn.BackgroundImage != null)
                {
                    handBtn.CheckedChanged -= OnHandBtnCheckedChanged;
                    // Button images created from package streams in LoadToolbarImageControls are
                    // released here together with their handlers.
                    handBtn.BackgroundImage.Dispose();
                    handBtn.BackgroundImage = null;
                }
                if (zoomInBtn != null && zoomInBtn.BackgroundImage != null)
                {
                    zoomInBtn.CheckedChanged -= OnZoomInBtnCheckedChanged;
                    zoomInBtn.BackgroundImage.Dispose();
                    zoomInBtn.BackgroundImage = null;
                }
                if (zoomOutBtn != null && zoomOutBtn.BackgroundImage != null)
                {
                    zoomOutBtn.CheckedChanged -= OnZoomOutBtnCheckedChanged;
                    zoomOutBtn.BackgroundImage.Dispose();
                    zoomOutBtn.BackgroundImage = null;
                }
                if (homeBtn != null && homeBtn.BackgroundImage != null)
                {
                    homeBtn.CheckedChanged -= OnHomeBtnCheckedChanged;
                    homeBtn.BackgroundImage.Dispose();
                    homeBtn.BackgroundImage = null;
                }

                if (WindowsFormHost1 != null)
                {
                    WindowsFormHost1.Dispose();
                    WindowsFormHost1 = null;
                }

                // Detaches the data-context, time-change and online-state handlers so none resets
                // buffers after disposal.
                DataContextChanged -= OnDataContextChanged;
                Microsoft.Win32.SystemEvents.TimeChanged -= SystemEventsTimeChanged;
                if (Device != null)
                {
                    Device.OnlineStateChangedEvent -= Device_OnlineStateChangedEvent;
                }

                _IsFirstValueRead = false;
            }
        }

        /// <summary>
        ///  To clear old chart data when communication is aborted or disconnected and after showing the
        ///  "communication failed" dialog attempted to update the chart.
        /// </summary>
        /// <param name="state">Online state</param>
        private void Device_OnlineStateChangedEvent(bool state)
        {

            // Only the offline transition clears data; coming back online changes nothing, and
            // recording continues from the slot time set below.
            if (!state)
            {              
                    // Clearing the recorded prefix and resetting the index, flag and slot time
                    // mirrors SystemEventsTimeChanged, so the next read starts a fresh series at
                    // the current time.
                    System.Array.Clear(_DataSeriesA, 0, _CurrentIndex);
                    System.Array.Clear(_DataSeriesB, 0, _CurrentIndex);
                    System.Array.Clear(_DataSeriesC, 0, _CurrentIndex);
                    System.Array.Clear(_DataSeriesD, 0, _CurrentIndex);
                    System.Array.Clear(_TimeStamps, 0, _CurrentIndex);

                    _CurrentIndex = 0;
                    _IsFirstValueRead = false;
                    _NextDataTime = DateTime.Now;
                _Log.Debug("MultilineChart :: Device_OnlineStateChangedEvent : Device communication is aborted or Disconnected : Cleared all the data from arrayList and currentIndex set to 0", LogType.FileOnly);
            }
        }
        #endregion
    }
}
