// Stand-in for the WPF Toolkit's date picker (assembly WPFToolkit, namespaces Microsoft.Windows.Controls
// and Microsoft.Windows.Controls.Primitives), built on WPF's own DatePicker. Like the toolkit it keeps its
// inner text box, of the toolkit's own type, in the private field _textBox, and the text box has a
// non-public Watermark property. Its template is in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Microsoft.Windows.Controls
{
    public class DatePicker : System.Windows.Controls.DatePicker
    {
        private Primitives.DatePickerTextBox _textBox;

        static DatePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DatePicker), new FrameworkPropertyMetadata(typeof(DatePicker)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("PART_TextBox") as Primitives.DatePickerTextBox;
        }
    }
}

namespace Microsoft.Windows.Controls.Primitives
{
    /// <summary>The text box of the date picker; its text is bound to the picker's Text.</summary>
    public class DatePickerTextBox : TextBox
    {
        internal object Watermark { get; set; }
    }
}
