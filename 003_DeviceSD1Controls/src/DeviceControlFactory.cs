/*
 * Builds UI objects from control definitions. It looks up a DataTemplate keyed by the definition's
 * TypeOf in its own resources, which Initialize fills by merging a XAML resource dictionary read
 * from the device package. Initialize must therefore succeed before any template can be found.
 * CreateWidget makes top-level widgets and registers their controller with the device.
 * CreateControl makes child controls for a widget controller, applies the enable and visible
 * rules, and adds them to that widget.
 */
namespace DeviceSD1.Controls
{
    using uDPI.UI;
    using System.Windows.Controls;
    using uDPI.Log;
    using System.Collections.Generic;
    using uDPI.Device;
    using uDPI.Common;
    using uDPI.Configuration;
    using System.Windows;
    using System;
    using System.IO;
    using System.Windows.Input;
    using System.Windows.Markup;
    using uDPI.Core;

    /// <summary>
    /// Derives from UserControl so that FindResource and the Resources collection are available for
    /// template lookup.
    /// </summary>
    public class DeviceControlFactory : UserControl, IControlFactory
    {

        protected ILogger _Log;

        #region Methods
        public DeviceControlFactory(ILogger log)
            : base()
        {
            this._Log = log;
        }
        /// <summary>
        /// A missing key makes FindResource throw ResourceReferenceKeyNotFoundException, which is
        /// logged, and null is returned. A resource found under the key that is not a DataTemplate
        /// also yields null, through the "as" cast.
        /// </summary>
        protected virtual DataTemplate SelectTemplate(ControlDefinition ctrlDefinition)
        {
            DataTemplate template = null;
            if (ctrlDefinition == null)
            {
                _Log.Error("ControlFactory::SelectTemplate: Failed to get the Data Template. Control definition is Null or Empty.", LogType.FileOnly);
                return template;
            }

            if (string.IsNullOrEmpty(ctrlDefinition.TypeOf))
            {
                _Log.Error("ControlFactory::SelectTemplate: Failed to get the Data Template. Control definition doesn't have resource definition.", LogType.FileOnly);
                return template;
            }
            try
            {
                object datatemplate = this.FindResource(ctrlDefinition.TypeOf);
                if (datatemplate != null)
                {
                    template = datatemplate as DataTemplate;
                }
            }
            catch (ResourceReferenceKeyNotFoundException exc)
            {
                _Log.Error(string.Format("ControlFactory::SelectTemplate:Failed to get the Data Template. Resource Key {0} not found. \n Detailed information \n {1}", ctrlDefinition.TypeOf, exc.Message), LogType.FileOnly);
            }

            return template;
        }

        /// <summary>
        /// Returns null, after logging, when the definition is null, no template matches, or the
        /// loaded content is not an IControl element.
        /// </summary>
        public uDPI.UI.IWidget CreateWidget(IClientDevice device, ControlDefinition controlDefinition, OperationMode operationMode)
        {
            if (controlDefinition == null)
            {
                _Log.Error("ControlFactory :: CreateWidget: DataTemplate is not found. controlDefinition is NUll.", LogType.FileOnly);
                return null;
            }

            DataTemplate template = SelectTemplate(controlDefinition);
            if (template == null)
            {
                _Log.Error(string.Format("ControlFactory::CreateWidget: DataTemplate is not found. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf), LogType.FileOnly);
                return null;
            }

            UIElement element = template.LoadContent() as UIElement;
            if (element == null)
            {
                _Log.Error(string.Format("ControlFactory::CreateWidget:Failed to load DataTemplate. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf), LogType.FileOnly);
                return null;
            }

            if (element is IControl)
            {
                IControl ctrl = element as IControl;
                // Definition, device, logger and mode are all assigned before Initialize, because
                // control initialization, as in DataControl, reads Definition and Device.
                ctrl.Definition = controlDefinition;
                ctrl.Device = device;
                ctrl.Logger = _Log;
                (element as IWidget).Mode = operationMode;
                IWidget widget = element as IWidget;
                widget.Initialize();

                // The controller is registered with the device only after Initialize has
                // completed.
                device.AddWidget(ctrl.Controller);
                return widget;
            }

            _Log.Error(string.Format("ControlFactory::CreateWidget:Control is not a IControl: Name = {0}, type = {1}", controlDefinition.Name, controlDefinition.TypeOf), LogType.FileOnly);

            return null;
        }

        /// <summary>
        /// Each rule overrides the ones before it. The definition's Enabled comes first. Access
        /// "Read" forces false and returns, skipping the later rules, and "ReadWrite" sets true. A
        /// non-empty EnableIf replaces the result with the device's feature-set match. An observer
        /// device forces false last. Example: Enabled true, Access "ReadWrite", EnableIf not
        /// matched gives false.
        /// </summary>
        public virtual void ApplyEnableRule(IControl control)
        {
            if (control == null)
            {
                return;
            }

            if (control.Definition == null)
            {
                return;
            }
            control.Enabled = control.Definition.Enabled;
            if (!string.IsNullOrEmpty(control.Definition.Access))
            {
                if (control.Definition.Access == "Read")
                {
                    control.Enabled = false;
                    return;
                }
                else if (control.Definition.Access == "ReadWrite")
                {
                    control.Enabled = true;
                }
            }

            if (!string.IsNullOrEmpty(control.Definition.EnableIf) && control.Device != null)
            {
                control.Enabled = control.Device.IsFeatureSetMatch(control.Definition.EnableIf);
            }
            if (control.Device != null)
            {
                if (control.Device.IsObserver)
                {
                    control.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Starts from the definition's Visible. When IncludeIf is set and a device exists, the
        /// feature-set match replaces it.
        /// </summary>
        public void ApplyVisibleRule(IControl DPIControl)
        {
            if (DPIControl == null)
            {
                return;
            }

            if (DPIControl.Definition == null)
            {
                return;
            }
            DPIControl.Visible = DPIControl.Definition.Visible;
            if (!string.IsNullOrEmpty(DPIControl.Definition.IncludeIf))
            {
                if (DPIControl.Device != null)
                {
                    DPIControl.Visible = DPIControl.Device.IsFeatureSetMatch(DPIControl.Definition.IncludeIf);
                }
            }
        }

        /// <summary>
        /// Null is returned, after logging, when no template matches or the content is not an
        /// IControl. The widget gets the control only after its rules have been applied.
        /// </summary>
        public IControl CreateControl(IWidgetController widget, ControlDefinition controlDefinition)
        {
            IControl control = null;
            DataTemplate template = SelectTemplate(controlDefinition);
            if (template == null)
            {
                _Log.Error(string.Format("DataTemplate is not found. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf), LogType.FileOnly);
                return control;
            }

            control = template.LoadContent() as IControl;
            if (control == null)
            {
                _Log.Error(string.Format("Failed to load DataTemplate. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf), LogType.FileOnly);
                return control;
            }

            if (control is UIElement)
            {
                // Local mode takes the Tab order inside this control from its own subtree.
                KeyboardNavigation.SetTabNavigation(control as UIElement, KeyboardNavigationMode.Local);
            }
            control.Definition = controlDefinition;
            control.Controller = widget;
            control.Device = widget.Device;
            control.Logger = _Log;
            control.Initialize();

            // Apply the enable and visible rule for the control
            this.ApplyEnableRule(control);
            this.ApplyVisibleRule(control);
            widget.AddControl(control);
            return control;
        }

        /// <summary>
        /// Returns true only when the package stream was found and parsed. Exceptions from
        /// XamlReader.Load are not caught here. Among merged dictionaries, the one added last wins
        /// for duplicate keys.
        /// </summary>
        public bool Initialize(IDPIPackage package, string ctrlDictionaryPath)
        {
            bool IsLoad = false;

            if (package == null)
            {
                _Log.Error("DeviceControlFactory:: Initialize:Failed to load Resource Dictionary file. DPI Package pointer is null", LogType.FileOnly);
                return IsLoad;
            }

            if (string.IsNullOrEmpty(ctrlDictionaryPath))
            {
                _Log.Error("DeviceControlFactory:: Initialize:Failed to load Resource Dictionary file. Control Dictionary resource name is null or empty", LogType.FileOnly);
                return IsLoad;
            }

            using (Stream stream = package.GetFileStream(ctrlDictionaryPath))
            {
                if (stream != null)
                {
                    ResourceDictionary ctrlRDictionary = (ResourceDictionary)XamlReader.Load(stream);
                    this.Resources.MergedDictionaries.Add(ctrlRDictionary);
                    IsLoad = true;
                    stream.Close();
                }
                else
                {
                    _Log.Error(string.Format("DeviceControlFactory:: Initialize:Failed to load Control Dictionary file {0} , UI May not load properly.", ctrlDictionaryPath), LogType.FileOnly);
                }
            }
            return IsLoad;
        }
        #endregion
    }
}
