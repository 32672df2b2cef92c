/*
 * Builds a WPF Grid from a GridDefinition. Initialize checks the definition, then BuildLayout asks
 * the device's control factory for one UI element per child definition and places each one by row,
 * column and span. SetMargin then applies an optional four-value margin. Device, Controller and
 * Logger must be assigned before Initialize, because every check and every child creation goes
 * through them. Enabled and Visible push their values onto the element from any thread and raise
 * PropertyChanged. Dispose disposes each child, clears the grid on its dispatcher and drops the
 * references it was given.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Log;
using uDPI.UI;
using Layout = System.Windows.Controls.Grid;
using Control = uDPI.Common.ControlDefinition;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Class to instantiate grid layout for widget control
    /// </summary>
    public class GridLayout : Layout, IControl, IDisposable
    {
        #region --Members--

        /// <summary>
        /// Control definition Object
        /// </summary>
        public ControlDefinition Definition
        {
            get;
            set;
        }

        /// <summary>
        /// Holds IWidgetController object 
        /// </summary>
        public IWidgetController Controller
        {
            get;
            set;
        }

        #endregion

        #region public interface 

        #region IControl

        /// <summary>
        /// Supplies the ControlFactory that BuildLayout uses to create every child; without it no
        /// child is built.
        /// </summary>
        public uDPI.Device.IClientDevice Device { get; set; }
        /// <summary>
        /// Receives every failure message; Initialize and its helpers call it directly, so it has
        /// to be set before Initialize runs.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Backing value for Enabled, starting at false. Initialize writes IsEnabled directly, so
        /// this field changes only through the Enabled setter.
        /// </summary>
        public bool _Enabled = false;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                // The stored value changes at once on the calling thread. On the UI thread the
                // element's IsEnabled follows immediately. From any other thread the update is
                // queued at ApplicationIdle priority and the setter returns before the element
                // changes; the queued action reads _Enabled when it runs, so the most recent set
                // wins.
                _Enabled = value;
                //if Dispatcher thread is calling the control then just change the value
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.IsEnabled = _Enabled;

                    }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                // PropertyChanged is raised right away on the caller's thread, which can be before
                // a queued IsEnabled update has taken effect.
                this.OnPropertyChanged("Enabled");
            }
        }

        public bool _Visible = true;
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The queued action uses this call's captured value rather than re-reading
                        // _Visible. False maps to Collapsed, which also gives up the element's
                        // layout space.
                        this.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                this.OnPropertyChanged("Visible");
            }
        }
        
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Backing delegate for PropertyChanged; the explicit add and remove accessors let
        /// OnPropertyChanged invoke it directly.
        /// </summary>
        protected System.ComponentModel.PropertyChangedEventHandler _PropertyChanged;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(String info)
        {
            if (_PropertyChanged != null)
                _PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }
        #endregion

        /// <summary>
        /// Initialize Grid Layout
        /// </summary>
        public void Initialize()
        {
            // Each failed check logs to file and returns, leaving the grid empty and otherwise
            // untouched.
            if (Definition == null)
            {
                Logger.Error("GridLayout::Initialize: Failed to Initialize Grid Layout. Definition is null", LogType.FileOnly);
                return;
            }
            // The as-cast yields null for any other definition type, which is then logged instead
            // of throwing.
            GridDefinition layout = Definition as GridDefinition;
            if (layout == null)
            {
                Logger.Error("GridLayout::Initialize: Failed to Initialize Grid Layout. Unable to typecast Definition to GridDefinition", LogType.FileOnly);
                return;
            }
            // Children are built before the margin and enabled state are applied. A failure inside
            // BuildLayout only logs, so Initialize still goes on to set navigation, margin and
            // IsEnabled.
            BuildLayout(layout);
            // Continue lets Tab move through the grid's children and then leave the grid at its
            // last child, instead of cycling inside it.
            System.Windows.Input.KeyboardNavigation.SetTabNavigation(this, System.Windows.Input.KeyboardNavigationMode.Continue);
            SetMargin(layout);
            // Assigned straight to IsEnabled, so the Enabled property, its backing field and
            // PropertyChanged are not updated here.
            IsEnabled = Definition.Enabled;
        }
        
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // Margin is a comma-separated left,top,right,bottom string; for example "5,10,5,0"
            // becomes Thickness(5,10,5,0). A missing or unparsable part logs at debug level and
            // leaves the current margin unchanged.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("GridLayout::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly);
                return;
            }

            double left, top, right, bottom = 0.0;

            // RemoveEmptyEntries drops blank parts, so "5,,10,0" yields three entries and fails
            // the count check. Entries past the fourth are ignored.
            string[] margins = ctrlDefinition.Margin.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margins.Count() < 4) {
                Logger.Debug("GridLayout::SetMargin: Failed to set Margin. Margin definition is invalid", LogType.FileOnly);
                return;
            }

            // Each part is parsed with the current culture's number format; the first part that
            // fails ends the method with no margin applied.
            if (!double.TryParse(margins[0].ToString(), out left)) {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]), LogType.FileOnly);
                return;
            }
            
            if (!double.TryParse(margins[1].ToString(), out top)) {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]), LogType.FileOnly);
                return;
            }
            
            if (!double.TryParse(margins[2].ToString(), out right)) {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margins[3].ToString(), out bottom)) {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]), LogType.FileOnly);
                return;
            }
            
            this.Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Populates controls
        /// </summary>
        /// <param name="gridDefinition"></param>
        private void BuildLayout(GridDefinition gridDefinition)
        {
            // Preconditions are a definition with a Children collection, plus Device, its
            // ControlFactory and Controller. If any is missing, the method logs and adds nothing.
            if (gridDefinition == null)
            {
                Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Layout Definition is null", LogType.FileOnly);
                return;
            }

            if (gridDefinition.Children == null)
            {
                Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Children control definition is null ", LogType.FileOnly);
                return;
            }

            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Device or ControlFactory or Controller object is null", LogType.FileOnly);
                return;
            }

            //build column definitions
            for (int i = 0; i < gridDefinition.ColumnCount; i++)
            {
                System.Windows.Controls.ColumnDefinition col = new System.Windows.Controls.ColumnDefinition();

                // The width rule reads the grid's own Definition.Width, not the child's. With -1
                // every column takes an equal star share of the available width. Any other value
                // gives each column a fixed 20 pixels, so a ColumnCount of 6 is then 120 pixels
                // wide.
                if (Definition.Width == -1)
                    col.Width = new GridLength(1, GridUnitType.Star);
                else
                    col.Width = new GridLength(20, GridUnitType.Pixel);
                this.ColumnDefinitions.Add(col);
            }


            //build row definitions and form layout
            System.Windows.Controls.RowDefinition rowDefn = new System.Windows.Controls.RowDefinition();
            // The first row is created before the loop and sized to its tallest child; later rows
            // are added only when a child ends a row.
            rowDefn.Height = new GridLength(1, GridUnitType.Auto);

            this.RowDefinitions.Add(rowDefn);

            // row and column form a cursor that moves left to right by each child's Prepend, Span
            // and Append, and wraps to the next row after an IsLast child. Example: Prepend 1,
            // Span 2, Append 0 places the control at column 1 spanning columns 1 and 2, leaving
            // the cursor at 3.
            int row = 0, column = 0;
            // iterate through the children of container
            foreach (IConfigurationElement configElementChild in gridDefinition.Children)
            {
                // The direct cast throws for an element that is not a ControlDefinition; the null
                // check below only catches null elements.
                var childControlDefinition = (ControlDefinition)configElementChild;
                if (childControlDefinition == null)
                {
                    Logger.Error(string.Format("GridLayout::AddControl: Failed to create control for the definition {0} ", gridDefinition.Name), LogType.FileOnly);
                    return;
                }

                // The factory result must be a UIElement to be placed. A null or non-UIElement
                // result ends the loop, and children already added stay in the grid.
                var ctrl = Device.ControlFactory.CreateControl(Controller, childControlDefinition) as UIElement;
                if (ctrl == null)
                {
                    Logger.Error(string.Format("GridLayout::BuildLayout: Failed to build Grid Layout. Failed to create control for the definition {0} ", gridDefinition.Name), LogType.FileOnly);
                    return;
                }

                // Prepend reserves that many columns before the control by moving the cursor; the
                // TextBlock is given the reserved row, column and span.
                if (childControlDefinition.Prepend > 0)
                {
                    TextBlock lblprepend = new TextBlock();

                    Layout.SetColumn(lblprepend, column);
                    Layout.SetRow(lblprepend, row);// move this to its respective row
                    Layout.SetColumnSpan(lblprepend, childControlDefinition.Prepend);
                    column = column + childControlDefinition.Prepend;
                }

                Layout.SetColumn(ctrl, column);
                Layout.SetRow(ctrl, row);
                Layout.SetColumnSpan(ctrl, childControlDefinition.Span);
                this.Children.Add(ctrl);

                // The cursor moves past the control's Span, so the next element starts right after
                // it.
                column = column + childControlDefinition.Span;

                // Append reserves columns after the control the same way Prepend does before it.
                if (childControlDefinition.Append > 0)
                {
                    TextBlock lblAppend = new TextBlock();
                    Layout.SetColumn(lblAppend, column);
                    Layout.SetRow(lblAppend, row);// move this to its respective row
                    Layout.SetColumnSpan(lblAppend, childControlDefinition.Append);
                    column = column + childControlDefinition.Append;
                }


                // IsLast ends the current row. A new auto-height row is added and the cursor
                // resets to column 0 of that row, so a definition whose final child is IsLast
                // leaves one empty auto row at the bottom.
                if (childControlDefinition.IsLast)
                {
                    System.Windows.Controls.RowDefinition rowDefn1 = new System.Windows.Controls.RowDefinition();
                    rowDefn1.Height = new GridLength(1, GridUnitType.Auto);
                    RowDefinitions.Add(rowDefn1);
                    row = row + 1;
                    column = 0;

                }
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the children; SuppressFinalize keeps the runtime from
            // finalizing this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (this.Children != null)
                {
                    // Each child is treated as an IControl and disposed before the collection is
                    // cleared.
                    foreach (IControl disposablectrl in this.Children)
                    {
                        if (disposablectrl != null)
                            disposablectrl.Dispose();
                    }

                    // Children can only be changed on the UI thread. Off that thread the clear is
                    // marshalled with a blocking Invoke, so Dispose returns only after the clear
                    // has finished.
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.Children.Clear();
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Children.Clear();
                        }));
                    }

                }
            }
            // These references are cleared on every call, including Dispose(false), so the layout
            // needs new assignments before it can build again.
            Device = null;
            Controller = null;
            Definition = null;

        }

        #endregion
    }
}
