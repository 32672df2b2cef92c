/*
 * Loads the SD1 device package through DeviceFactory and checks its user interface configuration.
 * The checks cover menu groups, widgets and their layouts, control templates and images,
 * mediators, method and popup launches, formatted enumeration text, language strings and data item
 * classes. Device builds and initializes a client device for a language and an optional frame UI.
 * ConnectedFrameUi supplies a frame UI over a connected Frame for the tests that need launches or
 * device reads. All and UserInterface flatten the configuration trees reached from the menu groups
 * and four named definitions, so checks can run over each element reached. FakeLog collects
 * errors, which tests expect to stay empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DeviceSD1.Controls;
using DeviceSD1.UI;
using FdtFrame;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Interfaces;
using uDPI.UI;
using uDTM.Core;
using Xunit;

namespace DeviceSD1.Tests
{
    /// <summary>The device package's user interface as the client device reads it, where it runs without WPF (the data
    /// item classes hold WPF fields, so their choice is seen by type name).</summary>
    public class PackageUiTests
    {
        /// <summary>
        /// The package files and device.state are looked up in the test output folder.
        /// </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The menu groups the tests walk; only OfflineMenuGroup is expected to have the Offline
        /// mode.
        /// </summary>
        private static readonly string[] Functions = { "OnlineMenuGroup", "Operate", "DeviceSettings", "Diagnostics", "OfflineMenuGroup" };
        private readonly FakeLog _Log = new FakeLog();

        /// <summary>
        /// 1033 is the default language id, and Initialize has to succeed before the configuration
        /// is read.
        /// </summary>
        private static IClientDevice Device(uint languageId = 1033, IFrameUi frameUi = null)
        {
            var device = DeviceFactory.CreateDevice(languageId, "SD-1 tests", new AssemblyPackageInformation("DeviceSD1.Package", "1.0.4.0", "a0dc82c0906bc0ae", Folder), frameUi);
            Assert.True(device.Initialize());
            return device;
        }

        /// <summary>The frame user interface of a frame stand-in connected to the device.</summary>
        private DeviceSD1FrameUi ConnectedFrameUi()
        {
            var frame = new Frame(Path.Combine(Folder, "device.state"));
            frame.Execute("connect");
            return new DeviceSD1FrameUi((IUDtmUIConnector)frame.Dtm, _Log);
        }

        /// <summary>
        /// Pre-order walk: the element itself comes first, then each child's whole subtree in turn.
        /// </summary>
        private static IEnumerable<IConfigurationElement> All(IConfigurationElement element)
        {
            return new[] { element }.Concat(element.Children.SelectMany(All));
        }

        private static IEnumerable<IConfigurationElement> UserInterface(IClientDevice device)
        {
            var ui = device.UIConfiguration;
            // Each menu group in Functions, plus the widget section and three widget definitions,
            // is expanded to all of its descendants.
            return Functions.Select(ui.GetMenuGroupDefinition).Concat<IConfigurationElement>(new IConfigurationElement[]
            {
                ui.GetSection("widgetSection"), ui.GetWidgetDefinition("HeaderWidget"), ui.GetWidgetDefinition("ZeroSpanMethod"), ui.GetWidgetDefinition("HartSettingsPopup")
            }).SelectMany(All);
        }

        private static WidgetDefinition Widget(IClientDevice device, string menuItem, string widget)
        {
            // Finds the menu item's entry in widgetSection and returns its child with the given
            // widget name; Single throws if there is none or more than one.
            return (WidgetDefinition)device.UIConfiguration.GetSection("widgetSection").GetElement(menuItem).Children.Single(w => w.Name == widget);
        }

        [Fact]
        public void EachFunctionsMenuGroupHoldsMenusWhoseItemsLaunchWidgetsOfTheWidgetSection()
        {
            var device = Device();
            var widgetSection = device.UIConfiguration.GetSection("widgetSection");
            foreach (var function in Functions)
            {
                var group = device.UIConfiguration.GetMenuGroupDefinition(function);
                Assert.Equal(function == "OfflineMenuGroup" ? "Offline" : "Online", group.Mode);
                Assert.All(group.Children, menu => Assert.Equal("Menu", Assert.IsType<MenuDefinition>(menu).TypeOf));
                var items = group.Children.SelectMany(menu => menu.Children).ToList();
                // Each menu item's name must resolve to a TabWidgetDefinition in the widget
                // section, which is the widget the item opens.
                Assert.All(items, item => Assert.IsType<TabWidgetDefinition>(widgetSection.GetElement(Assert.IsType<MenuItemDefinition>(item).Name)));
                // Only the first item of each group is checked for the first-in-group flag.
                Assert.True(((MenuItemDefinition)items[0]).IsFirstInGroup);
            }
            // The online group's menus must keep this order.
            Assert.Equal(new[] { "OperateMenu", "SettingsMenu", "DiagnosticsMenu" }, device.UIConfiguration.GetMenuGroupDefinition("OnlineMenuGroup").Children.Select(menu => menu.Name));
        }

        [Fact]
        public void AWidgetsViewIsALayoutOfControlsBoundToTheVariables()
        {
            var widget = Widget(Device(), "Maintenance", "ZeroSpanWidget");

            var layout = Assert.IsType<StackLayoutDefinition>(widget.View.Children.Single());
            var checkBox = Assert.IsType<CheckBoxDefinition>(layout.Children[0]);
            // The check box binds to the zero_span_bit variable and uses the LocalCheckBox
            // template.
            Assert.Equal(new[] { "zero_span_bit", "zero_span_bit", "LocalCheckBox" }, new[] { checkBox.Name, checkBox.DataItem, checkBox.TypeOf });
            var button = Assert.IsType<ButtonDefinition>(layout.Children[1]);
            // The button's Action names the event that a widget controller runs.
            Assert.Equal(new[] { "ZeroSpanCalibration", "ZeroSpanCalibration", "Button" }, new[] { button.Name, button.Action, button.TypeOf });
        }

        [Fact]
        public void AttributesFillTheMostDerivedFieldsAndTheOthersKeepTheirDefaults()
        {
            var device = Device();
            var method = Assert.IsType<MethodWidgetDefinition>(device.UIConfiguration.GetWidgetDefinition("ZeroSpanMethod"));
            // Attributes in the configuration set the method widget's own fields: its default
            // page, its target and subscription.
            Assert.Equal("ZeroSpanPage", method.DefaultMethodPage);
            Assert.Equal("ContentHolderWidget", method.Target);
            Assert.True(method.CanSubscribe);
            Assert.True(((MethodPageDefinition)method.Children[0].Children.Single(page => page.Name == "MethodCancelledPage")).IsCancelPage);

            var header = (StackLayoutDefinition)((WidgetDefinition)device.UIConfiguration.GetWidgetDefinition("HeaderWidget")).View.Children.Single();
            // The header's layout takes its orientation and alignment from attributes, while Width
            // is expected at -1.
            Assert.Equal("Horizontal", header.Orientation);
            Assert.Equal("Top", header.VerticalAlignment);
            Assert.Equal(-1, header.Width);
        }

        [Fact]
        public void TheControlDictionaryHasATemplateForEveryTypeOfAndThePackageEveryImageTheConfigurationNames()
        {
            var device = Device();
            // ControlDictionary.xaml keys its templates with x:Key in the XAML namespace.
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var templates = XDocument.Load(device.Package.GetFileStream("ControlDictionary.xaml")).Root.Elements().Select(t => (string)t.Attribute(x + "Key"));
            var elements = UserInterface(device).ToList();

            var typeOfs = elements.OfType<ControlDefinition>().Select(control => control.TypeOf).Where(typeOf => typeOf != null).Distinct();
            // Every TypeOf used in the interface must name a template; Except leaves the ones that
            // have none.
            Assert.Empty(typeOfs.Except(templates));
            // Image files come from image sources and from menu item small icons; null entries are
            // skipped.
            var images = elements.OfType<ImageDefinition>().Select(image => image.ImageSource).Concat(elements.OfType<MenuItemDefinition>().Select(menu => menu.SmallIconPath)).Where(file => file != null).ToList();
            Assert.Contains("SDGP.png", images);
            // Each named image has to be a file inside the package.
            Assert.All(images, file => Assert.NotNull(device.Package.GetFileStream(file)));
        }

        [Fact]
        public void AWidgetControllerCreatesTheMediatorsItsDefinitionNames()
        {
            var device = Device();
            // The DeviceImageWidget definition under DeviceInfo names a DeviceImage mediator,
            // which Initialize must create without logging an error.
            var controller = new WidgetController(device, _Log) { Definition = Widget(device, "DeviceInfo", "DeviceImageWidget") };

            Assert.True(controller.Initialize());

            // The mediator's type is compared by its full name.
            Assert.Equal("DeviceSD1.BL.SDHARTDeviceImageMediator", controller.MediatorCollection["DeviceImage"].GetType().FullName);
            Assert.Empty(_Log.Errors);
        }

        [Fact]
        public void TheZeroSpanButtonLaunchesTheMethodWhosePageRunsIt()
        {
            // A connected frame UI is needed because methods and popups launch only while the DTM
            // is online.
            var frameUi = ConnectedFrameUi();
            string launched = null;
            frameUi.ShowMethod += name => launched = name;
            var device = Device(frameUi: frameUi);
            var controller = new WidgetController(device, _Log) { Definition = Widget(device, "Maintenance", "ZeroSpanWidget") };

            // ExecuteEvent runs the button's action, which raises ShowMethod with the name of the
            // method widget.
            Assert.True(controller.ExecuteEvent("ZeroSpanCalibration"));

            Assert.Equal("ZeroSpanMethod", launched);
            var pages = (MethodPagesDefinition)device.UIConfiguration.GetWidgetDefinition(launched).Children[0];
            // The page type is loaded through the package's type loader and constructed with the
            // log as its single argument.
            var page = Activator.CreateInstance(device.TypeLoader.LoadType(((MethodPageDefinition)pages.GetElement("ZeroSpanPage")).Type), _Log);
            Assert.IsAssignableFrom<MethodPage>(page);
        }

        [Fact]
        public void TheHartSettingsButtonLaunchesThePopupWhoseFieldsAreVariablesOfTheDevice()
        {
            var frameUi = ConnectedFrameUi();
            string launched = null;
            frameUi.ShowPopup += name => launched = name;
            var device = Device(frameUi: frameUi);
            var widget = Widget(device, "Output", "OutputWidget");
            var controller = new WidgetController(device, _Log) { Definition = widget };

            // The output widget's layout holds a button whose action is HartSettings.
            Assert.Contains(widget.View.Children.Single().Children, control => control is ButtonDefinition button && button.Action == "HartSettings");
            Assert.True(controller.ExecuteEvent("HartSettings"));

            Assert.Equal("HartSettingsPopup", launched);
            var fields = ((WidgetDefinition)device.UIConfiguration.GetWidgetDefinition(launched)).View.Children.Single().Children.Cast<ControlDefinition>().ToList();
            Assert.NotEmpty(fields);
            // Each field of the popup is a LineTextDefinition whose DataItem is a variable of the
            // device configuration.
            Assert.All(fields, field => Assert.NotNull(device.FDADeviceConfiguration.GetVariableDefinition(Assert.IsType<LineTextDefinition>(field).DataItem)));
        }

        [Fact]
        public void TheTrendWidgetShowsTheStatusItemsWhichTheDeviceAnswersAsBooleans()
        {
            var frameUi = ConnectedFrameUi();
            // The layout comes from a device made without a frame UI; the reads go separately
            // through frameUi.
            var layout = (StackLayoutDefinition)Widget(Device(), "ProcessValues", "TrendWidget").View.Children.Single();

            // The status images sit in the layout's one nested stack layout, and each is bound to
            // a status variable.
            var status = layout.Children.OfType<StackLayoutDefinition>().Single().Children.Select(control => Assert.IsType<TrendStatusImageDefinition>(control).DataItem).ToList();

            Assert.Equal(new[] { "rom_error", "eeprom_error", "ram_error", "sensor_abnormalities", "full_scale_over", "gas_alarm", "initial_clear", "inhibit_setting", "alarm_test", "maintenance_mode" }, status);
            frameUi.Read(new OperationContext { OperationMode = OperationMode.Online }, new DpiList<ReadSpecifier>(status.Select(name => new ReadSpecifier(name))), out var read);
            // Each online read must give a value whose text parses as a boolean; the item name is
            // the failure message.
            Assert.All(read, result => Assert.True(bool.TryParse(result.GetValue()?.ToString(), out _), result.Name));
        }

        [Fact]
        public void AnEnumeratedVariablesFormattedTextIsItsEntrysText()
        {
            var device = Device();
            // Formats a value as the user interface would, with the variable's formatter and
            // display format.
            Func<string, object, string> text = (name, value) =>
            {
                var variable = device.FDADeviceConfiguration.GetVariableDefinition(name);
                return device.GetFormattedText(variable.Formatter, value, variable.DisplayFormat);
            };

            // Entry 0 of zero_result_data reads Successful and entry 2 of span_result_data reads
            // Not performed; the booleans of maintenance_mode map to Off and On.
            Assert.Equal("Successful", text("zero_result_data", 0));
            Assert.Equal("Not performed", text("span_result_data", 2));
            Assert.Equal("Off", text("maintenance_mode", false));
            Assert.Equal("On", text("maintenance_mode", true));
        }

        [Fact]
        public void TheStringsAreThoseOfTheLanguageAndFollowItsChange()
        {
            var device = Device(1031);
            // With 1031 as the language id, res_Next gives the German word Weiter.
            Assert.Equal("Weiter", device.ResourceProvider.GetString("res_Next"));
            string changedTo = null;
            device.ResourceProvider.LanguageChanged += culture => changedTo = culture;

            // Loading a culture raises LanguageChanged with the culture's name and switches the
            // strings to it.
            device.ResourceProvider.LoadLanguageCulture("en-US");

            Assert.Equal("en-US", changedTo);
            Assert.Equal("Next", device.ResourceProvider.GetString("res_Next"));
        }

        [Fact]
        public void EveryKeyTheUserInterfaceReadsHasAStringInEachLanguage()
        {
            var device = Device();
            // Keys the user interface reads by name, as opposed to labels taken from the
            // configuration; they are used here exactly as spelled.
            var read = new[]
            {
                "res_DeviceName", "res_Version", "res_ApplyMsgbox", "res_ApplicationTitle", "res_Apply", "res_ApplyAll", "res_Close",
                "res_CharacterDoesNotMatchInputMask", "res_Parameter", "res_TransmitterRejected", "res_Back", "res_Cancel", "res_Next",
                "res_Finish", "res_HandPan", "res_ZoomIn", "res_ZoomOut", "res_Home", "res_TimeSec", "gasConcentration_label", "res_Error",
                "res_Value_Changed", "res_Insecure_Value", "res_Dynamic_Value", "res_Warning", "Maitenance_respose_string",
                "Alarm_respose_string", "Zerospan_respose_string"
            };
            // The labels of each element reached, and every variable's label and description, are
            // keys that need a string too.
            var labels = UserInterface(device).OfType<ConfigurationElement>().Select(element => element.Label).Where(label => label != null);
            var variables = device.FDADeviceConfiguration.Variables.Values;
            var keys = read.Concat(labels).Concat(variables.SelectMany(v => new[] { v.Label, v.Description })).Distinct().ToList();

            foreach (var language in device.DeviceDefinition.SupportedLanguages.Lanuguages)
            {
                device.ResourceProvider.LoadLanguageCulture(language.Culture);
                // A key that comes back unchanged counts as missing in that language.
                Assert.DoesNotContain(keys, key => device.ResourceProvider.GetString(key) == key);
            }
        }

        [Fact]
        public void AVariableGetsTheDataItemClassOfItsDataTypeElseOfItsKind()
        {
            // The cast reaches DataItemType, which maps a variable name to its data item class.
            var device = (ClientDevice)Device();
            // date gets a class chosen by its data type, the enumerated gasConcentrationUnits gets
            // the enum class, and tag falls back to the base DataItem.
            Assert.Equal("DeviceSD1.Controls.DateDataItem", device.DataItemType("date").FullName);
            Assert.Equal("DeviceSD1.Controls.EnumDataItem", device.DataItemType("gasConcentrationUnits").FullName);
            Assert.Equal("DeviceSD1.Controls.DataItem", device.DataItemType("tag").FullName);
        }
    }
}
