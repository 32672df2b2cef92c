/*
 * Runs a WPF text-entry control tied to a device data item. Key, text-input and paste handlers
 * check each entry against the item's data type and block what does not fit. The text-changed and
 * focus-loss handlers run the item's configured validators and set its status and error fields.
 * Every edit first marks the item hot through OnDataChanged, and IsHot decides whether those two
 * handlers check the user's text or only classify the stored value. Initialize picks the layout
 * style, subscribes to item and language events and sizes the box, and Dispose removes the
 * subscriptions again.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using uDPI;
using uDPI.Device;
using uDPI.UI;
using uDPI.Data;
using uDPI.Configuration;
using uDPI.Common;
using uDPI.UI.Validators;
using uDPI.Localization;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for TextControl.xaml
    /// </summary>
    public partial class TextControl : DataControl
    {
        #region Private Fields

        /// <summary>
        /// Fallback tooltip, created collapsed in Initialize, used only when the definition
        /// supplies no description that the resource provider can resolve.
        /// </summary>
        private ToolTip _ToolTip;
        /// <summary>
        /// Caret position that OnPreviewKeyDown computes and OnTextChanged restores for String and
        /// Packed items; -1 means no position should be restored, and every preview key press
        /// resets it to -1 first.
        /// </summary>
        private int _TextBoxCaretIndex = -1;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicated, whether the Shift key is pressed or not
        /// </summary>
        private bool IsShiftKey { get; set; }

        /// <summary>
        /// Gets or sets the Control Key Press state
        /// </summary>
        public bool IsControlKeyDown { get; set; }
   

        /// <summary>
        /// Gets or sets a value indicating whether the control is enabled
        /// </summary>
        public override bool Enabled
        {
            // Enabled reads and writes the enabled state of the whole grid, so the label, status
            // image and unit label follow it along with the text box.
            get { return this.TextGrid.IsEnabled; }
            set
            {
                // The setter may be called from a non-UI thread, so the write is marshalled
                // synchronously to the dispatcher that owns the grid.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(() => this.TextGrid.IsEnabled = value);
                }
                else
                {
                    this.TextGrid.IsEnabled = value;
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Wires the editing handlers on the inner text box; Dispose detaches the same handlers, so
        /// any handler added here must also be removed there.
        /// </summary>
        public TextControl()
        {
            this.InitializeComponent();
            this.Text.KeyUp += new KeyEventHandler(OnKeyUp);
            this.Text.KeyDown += new KeyEventHandler(OnKeyDown);
            this.Text.PreviewTextInput += new TextCompositionEventHandler(OnPreviewTextInput);
            this.Text.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(OnPreviewMouseDown);
            this.Text.TextChanged += new TextChangedEventHandler(OnTextChanged);
            this.Text.LostFocus += new System.Windows.RoutedEventHandler(OnLostFocus);
            this.Text.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
        }
        #endregion

        #region Private Methods
        #region Events

        /// <summary>
        /// Handles Key Up event for text box
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">KeyEventArgs</param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // The cast with as yields null for a sender that is not a TextBox, so this handler
            // assumes it is attached only to the inner box.
            if (!(sender as TextBox).IsReadOnly)
            {
                // IsControlKeyDown comes from OnKeyDown, where it records only whether the key of
                // that event was a Ctrl key.
                if (Key.V == e.Key && this.IsControlKeyDown)
                {
                    this.OnDataChanged();
                }
                // Cut needs Ctrl as the only modifier; with Ctrl+Shift+X the modifiers differ and
                // the item is not marked hot here.
                if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    this.OnDataChanged();
                }
                // Backspace and Delete change the text without raising text input, so they mark
                // the item hot here and again in OnKeyDown and OnPreviewKeyDown.
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    this.OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Handles Key Down event for text box
        /// </summary>
        /// <param name="sender">Passed on Event</param>
        /// <param name="e">KeyEventArgs for Modificaitons</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Overwritten on every key-down, so the flag is true only while the latest key-down
            // was LeftCtrl or RightCtrl.
            this.IsControlKeyDown = (Key.LeftCtrl == e.Key || Key.RightCtrl == e.Key) ? true : false;
            if (this.IsControlKeyDown && Key.V == e.Key)
            {
                this.OnDataChanged();
            }
            if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.OnDataChanged();
            }
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                this.OnDataChanged();
            }

            // A direct cast throws for a sender of another type, which makes the null check below
            // a guard only against a null sender.
            var txt = (TextBox)sender;
            if (txt != null)
            {
                // Marking the event handled on a read-only or disabled box stops the key from
                // being processed further along its route.
                if (txt.IsReadOnly || !txt.IsEnabled)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// OnTextBoxTextInput
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">TextCompositionEventArgs</param>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Text input arrives here before the box inserts it, so setting Handled to true
            // rejects the typed characters.
            TextBox textBox = sender as TextBox;
            if (!textBox.IsReadOnly)
            {
                bool isValidCharacter;

                // Trigger PreEditAction event.
                if (this.Controller != null && this.Controller.MediatorCollection != null)
                {
                    // Each registered mediator is told about the edit before the character is
                    // checked; null entries in the collection are skipped.
                    foreach (IWidgetMediator widgetMediator in this.Controller.MediatorCollection)
                    {
                        if (null != widgetMediator)
                        {
                            // Pre-Edit Action Handler.
                            widgetMediator.OnPreEditAction(this, new DataItemEventArgs(this.DataItem));
                        }
                    }
                }

                // The validators return true for input that must be blocked, and that result is
                // assigned to Handled below.
                isValidCharacter = this.ValidateControlInput(e.Text, textBox.CaretIndex);
                // When the selection contains a minus sign the input is always let through,
                // because typing replaces the selection and a per-character check against the rest
                // of the text cannot judge the result.
                if (textBox.SelectedText.Contains("-"))
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = isValidCharacter;
                }

                if (e.Handled)
                {
                    return;
                }
                else
                {
                    // Accepted input marks the item hot, which switches OnTextChanged and
                    // OnLostFocus into user-data validation.
                    this.OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Handles the preview mouse down event 
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">System.Windows.Input.MouseButtonEventArgs</param>
        private void OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // ClickCount is 2 for a double click, so only a third or later rapid click selects the
            // whole text and focuses the box.
            if (e.ClickCount > 2)
            {
                this.Text.SelectAll();
                this.Text.Focus();
            }
        }

        /// <summary>
        /// OnTextChanged
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Without a data item or device nothing can be validated, so the change is only
            // logged.
            if (this.DataItem == null || this.Device == null)
            {
                this.Logger.Error("TextControl :: OnTextChanged : OnText Changed event failed. DataItem or Device is Null", LogType.FileOnly);
                return;
            }

            // Cleared before any branch runs so that a failure from an earlier keystroke does not
            // stick once the text changes.
            this.DataItem.IsInvalidData = false;

            if (this.Device == null)
            {
                this._Log.Error(string.Format("TextControl :: OnTextChanged : OnText Changed event failed for definition {0}. Device is Null", this.Definition), LogType.FileOnly);
                return;
            }

            // Hot means the user has edited the field; a value that has not been edited skips
            // validation and is only classified in the else branch.
            if (this.DataItem.IsHot)
            {
                bool validInput = true;
                TextBox textBox = sender as TextBox;

                if (textBox == null)
                {
                    this.Logger.Error(string.Format("TextControl :: OnTextChanged : Failed to typecast sender as TextBox for dataItem {0}. TextBox is Null", this.DataItem.Name), LogType.FileOnly);
                    return;
                }

                // The status stays InvalidUserData while the edit is pending; OnLostFocus and
                // ProcessPropertyChanged are the places in this control that later move it to
                // ValidUserData.
                this.DataItem.ValidationError = string.Empty;
                this.DataItem.Status = IOStatus.InvalidUserData;
                this.DataItem.SetUserChangedValue(textBox.Text);
                // An emptied box also writes the empty text as the item's value, not only as the
                // user-changed value.
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    this.DataItem.SetValue(textBox.Text);
                }

                if (this.DataItem.Definition != null && this.DataItem.Definition.Children.Count > 0)
                {
                    // Validators are the definition's child elements, checked in order; the direct
                    // cast requires every non-null child to be a ValidatorDefinition.
                    foreach (IConfigurationElement element in this.DataItem.Definition.Children)
                    {
                        ValidatorDefinition definition = (ValidatorDefinition)element;
                        if (definition == null)
                        {
                            this.Logger.Error(string.Format("TextControl :: OnTextChanged : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", this.DataItem.Name), LogType.FileOnly);
                            continue;
                        }

                        // The device maps a validator type name to a validator instance, and the
                        // definition is assigned to it just before use, so the same instance is
                        // reconfigured on each call.
                        IValidator validator = this.Device.GetValidator(definition.Type);
                        if (validator != null)
                        {
                            // Assign the validator definition
                            validator.Definition = definition;
                            validInput = validator.IsValid(textBox.Text);
                            // Input also fails when the definition sets a positive MaxLength and
                            // the text is longer; for example, MaxLength 8 with a 9-character text
                            // fails even if the validator accepts it.
                            if (!validInput || ((this.Definition.MaxLength > 0) && (this.Text.Text.Length > this.Definition.MaxLength)))
                            {
                                this.DataItem.ValidationError = "Character does not match input mask.";
                                this.DataItem.IsInvalidData = true;
                                if (!string.IsNullOrEmpty(definition.ErrorDescription))
                                {
                                    // The error text shown on the status image is a resource key
                                    // resolved through the device's resource provider.
                                    this.StatusImage.ToolTip = this.Device.ResourceProvider.GetString(definition.ErrorDescription);
                                }

                                // The first failing validator stops the loop, so later validators
                                // neither run nor reset IsInvalidData.
                                break;
                            }

                            // For the packedascii format the box content is forced to upper case
                            // and the caret is moved to the end of the text.
                            if (definition is FormatValidatorDefinition &&
                                            !string.IsNullOrEmpty((definition as FormatValidatorDefinition).Format)
                                                && (definition as FormatValidatorDefinition).Format == "packedascii")
                            {
                                this.Text.Text = this.Text.Text.ToUpper();
                                this.Text.CaretIndex = this.Text.Text.Length;
                            }
                            // Reached only when this validator passed, so a valid validator clears
                            // the flag that an earlier one may have set.
                            this.DataItem.IsInvalidData = false;
                        }
                    }
                }

                // For TextChanged, Handled only stops further routing of the event; the text in
                // the box stays as typed.
                e.Handled = !validInput;

                // Restores the caret that OnPreviewKeyDown computed. For example, SelectionStart 3
                // and Backspace give index 2, so the caret stays where the deleted character was.
                // With SelectionStart 0 and Backspace the index is -1 and nothing is restored.
                if ((this._TextBoxCaretIndex >= 0) 
                    && (this.DataItem.Definition.DataType == "String" 
                    || this.DataItem.Definition.DataType == "Packed"))
                {
                    this.Text.Select(this._TextBoxCaretIndex, 0);
                }
            }
            else
            {
                // A value that has not been read yet leaves the item in InvalidOrRead, which is
                // also the state Initialize sets.
                if (this.DataItem.Value == null)
                {
                    this.DataItem.Status = IOStatus.InvalidOrRead;
                    return;
                }
                // Dynamic storage counts as dynamic data only when the control definition is also
                // marked dynamic; otherwise the value counts as valid user data.
                if (this.DataItem.Definition.StorageType == "Dynamic" && this.Definition.IsDynamic)
                {
                    this.DataItem.Status = IOStatus.InvalidDynamicData;
                    this.DataItem.IsDynamicData = true;
                }
                else
                {
                    this.DataItem.Status = IOStatus.ValidUserData;
                }
            }
        }

        /// <summary>
        /// OnTextControlLostFocus event
        /// </summary>
        /// <param name="sender">the object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Same guard as OnTextChanged: without a data item or device the focus loss is only
            // logged.
            if ((this.DataItem == null) || (this.Device == null))
            {
                this.Logger.Error("TextControl :: OnLostFocus : OnLostFocus event failed. DataItem or Device is Null", LogType.FileOnly);
                return;
            }

            // Errors are reset on every focus loss and then rebuilt from the current text below.
            this.DataItem.IsInvalidData = false;
            this.DataItem.ValidationError = string.Empty;

            if (this.Device == null)
            {
                this._Log.Error(string.Format("TextControl :: OnLostFocus : OnLostFocus event failed for definition {0}. Device is Null", this.Definition), LogType.FileOnly);
                return;
            }

            // Only edited items are validated and committed; an untouched item is just classified
            // in the else branch.
            if (this.DataItem.IsHot)
            {
                // Handle Validations
                if (this.DataItem.Definition != null && this.DataItem.Definition.Children.Count > 0)
                {
                    foreach (IConfigurationElement element in this.DataItem.Definition.Children)
                    {
                        ValidatorDefinition definition = (ValidatorDefinition)element;
                        if (definition == null)
                        {
                            this.Logger.Error(string.Format("TextControl :: OnLostFocus : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", this.DataItem.Name), LogType.FileOnly);
                            continue;
                        }

                        // Non-empty text is run through each validator, and a validator type the
                        // device does not know is skipped rather than treated as a failure.
                        if (!string.IsNullOrEmpty(this.Text.Text) && definition != null && definition.Type != null)
                        {
                            IValidator validator = this.Device.GetValidator(definition.Type);
                            if (validator == null)
                            {
                                continue;
                            }

                            // Assign the validator definition
                            validator.Definition = definition;
                            if (validator.IsValid(this.Text.Text))
                            {
                                continue;
                            }
                            else
                            {
                                // The first failing validator sets the error and stops the loop,
                                // but the commit step after the loop still runs.
                                this.DataItem.ValidationError = "Character does not match input mask.";
                                this.DataItem.IsInvalidData = true;
                                break;
                            }
                        }
                        else if (string.IsNullOrEmpty(this.Text.Text) && this.DataItem.DeviceValue != null)
                        {
                            // An emptied numeric field reverts to the value last read from the
                            // device, is no longer hot and counts as valid. The method then
                            // returns, so the commit step below is skipped.
                            if (this.DataItem.Definition.DataType != "String" && this.DataItem.Definition.DataType != "Packed")
                            {
                                this.DataItem.SetUserValue(this.DataItem.DeviceValue);
                                this.DataItem.IsHot = false;
                                this.DataItem.Status = IOStatus.ValidUserData;
                                return;
                            }
                        }
                        else if (string.IsNullOrEmpty(this.Text.Text))
                        {
                            // With no device value to fall back on, an emptied numeric field
                            // commits the empty text as its user value; String and Packed fields
                            // are left unchanged.
                            if (this.DataItem.Definition.DataType != "String" && this.DataItem.Definition.DataType != "Packed")
                            {
                                this.DataItem.SetUserValue(this.Text.Text);
                            }
                        }
                    }
                }

                // Set String Value
                if (!string.IsNullOrEmpty(this.Text.Text) && this.DataItem.DeviceValue != null)
                {
                    // Commits only when a device value exists. The text must convert to the item's
                    // data type, but the raw text, not the converted value, is what gets stored.
                    object nativeTypeValue = null;
                    if (this.ConvertValueToNativeType(this.DataItem.Definition.DataType, this.Text.Text, out nativeTypeValue))
                    {
                        this.DataItem.SetUserValue(this.Text.Text);
                    }
                    else
                    {
                        // A conversion failure marks the data invalid. For example, "40000" for an
                        // Int16 item fails short.TryParse and reaches this branch.
                        this.DataItem.ValidationError = "Character does not match input mask.";
                        this.DataItem.IsInvalidData = true;
                    }
                }
            }
            else
            {
                // An unedited item with no value, or with an empty value in a non-string type,
                // counts as not yet read; an empty String or Packed value is still a valid value.
                if (this.DataItem.Value == null ||
                    (string.IsNullOrEmpty(this.DataItem.Value.ToString())
                    && this.DataItem.Definition.DataType != "String"
                    && this.DataItem.Definition.DataType != "Packed"))
                {
                    this.DataItem.Status = IOStatus.InvalidOrRead;
                    return;
                }
                // Same dynamic-data rule as the matching branch in OnTextChanged.
                if (this.DataItem.Definition.StorageType == "Dynamic" && this.Definition.IsDynamic)
                {
                    this.DataItem.Status = IOStatus.InvalidDynamicData;
                    this.DataItem.IsDynamicData = true;
                }
                else
                {
                    this.DataItem.Status = IOStatus.ValidUserData;
                }
            }
        }

        /// <summary>
        /// OnPreviewKeyDown
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">KeyEventArgs</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Recorded for the OEM-key check further down, and true only when Shift is the sole
            // modifier.
            this.IsShiftKey = Keyboard.Modifiers == ModifierKeys.Shift ? true : false;
            // Reset before the early return so that a caret index from an earlier key press is
            // never restored.
            this._TextBoxCaretIndex = -1;
            if ((this.DataItem == null) || (this.Device == null))
            {
                this.Logger.Error("TextControl :: OnPreviewKeyDown : OnPreviewKeyDown event failed. DataItem or Device is Null", LogType.FileOnly);
                return;
            }

            // Works out where the caret should sit after the edit, using the selection start
            // before the key applies. Delete, or Backspace over a selection, keep the start. Plain
            // Backspace moves one left. Any other key, including non-editing keys, moves one
            // right.
            if (this.DataItem.Definition.DataType == "String" || this.DataItem.Definition.DataType == "Packed")
            {
                if (Key.Delete == e.Key || (Key.Back == e.Key && !string.IsNullOrEmpty(this.Text.SelectedText)))
                {
                    this._TextBoxCaretIndex = this.Text.SelectionStart;
                }
                else if (Key.Back == e.Key)
                {
                    this._TextBoxCaretIndex = this.Text.SelectionStart - 1;
                }
                else
                {
                    this._TextBoxCaretIndex = this.Text.SelectionStart + 1;
                }
            }

            // Backspace and Delete, and Space in numeric types, mark the item hot and clear the
            // user-changed value before the key changes the text.
            if (((this.DataItem.Definition.DataType != "String"
                    && this.DataItem.Definition.DataType != "Packed")
                    && (Key.Space == e.Key)) || (Key.Back == e.Key) || (Key.Delete == e.Key))
            {
                this.OnDataChanged();
                this.DataItem.SetUserChangedValue(null);
            }
            else 
            {
                if (this.DataItem.Definition.DataType != "String"
                        && this.DataItem.Definition.DataType != "Packed")
                        {
                            if (Key.Space == e.Key)
                            {
                                e.Handled = true;
                            }
                        }
            }

            // Extra per-validator key filtering; the same cast and null-skip rules apply as in
            // OnTextChanged.
            if (this.DataItem.Definition != null && this.DataItem.Definition.Children.Count > 0)
            {
                foreach (IConfigurationElement element in this.DataItem.Definition.Children)
                {
                    ValidatorDefinition definition = (ValidatorDefinition)element;
                    if (definition == null)
                    {
                        this.Logger.Error(string.Format("TextControl :: OnPreviewKeyDown : Failed to get Validator definition from validators for dataItem {0}. TextBox is Null", this.DataItem.Name), LogType.FileOnly);
                        continue;
                    }

                    // These OEM keys, some only with Shift held, are rejected when the validator
                    // format is packedascii; which characters they produce depends on the keyboard
                    // layout.
                    if ((Key.Oem3 == e.Key) ||
                     (IsShiftKey && Key.Oem4 == e.Key)
                    || (IsShiftKey && Key.Oem6 == e.Key)
                         || (IsShiftKey && Key.Oem5 == e.Key))
                    {
                        if (definition is FormatValidatorDefinition && (definition as FormatValidatorDefinition).Format == "packedascii")
                        {
                            e.Handled = true;
                            return;
                        }
                    }

                    // Space is swallowed for every data type except String and Packed, so numeric
                    // fields cannot receive it as a key press.
                    if ((this.DataItem.Definition != null && this.DataItem.Definition.DataType != null
                    && Key.Space == e.Key) && this.DataItem.Definition.DataType != "String"
                    && Key.Space == e.Key && this.DataItem.Definition.DataType != "Packed")
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// OnTextBoxTextPasting
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">DataObjectPastingEventArgs</param>
        private void OnTextPasting(object sender, DataObjectPastingEventArgs e)
        {
            // if data object has string format
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // convert data object to string
                string text = e.DataObject.GetData(typeof(string)) as string;

                // Empty or non-string clipboard data is ignored and the paste goes ahead
                // unchanged.
                if (!string.IsNullOrEmpty(text))
                {
                    TextBox textBox = sender as TextBox;
                    if (!textBox.IsReadOnly)
                    {
                        // The whole pasted string is checked with the same rules as typed input,
                        // and the caret position is used for signed integers.
                        bool isValidCharacter = this.ValidateControlInput(text, textBox.CaretIndex);
                        if (textBox.SelectedText.Contains("-"))
                        {
                            // As with typed input, a selection containing a minus sign lets the
                            // paste through without checking it.
                            e.Handled = false;
                        }
                        else
                        {
                            e.Handled = isValidCharacter;
                        }

                        if (e.Handled)
                        {
                            // Handled alone does not stop a paste; CancelCommand aborts it so
                            // nothing is inserted.
                            e.CancelCommand();
                            return;
                        }
                    }

                    // Also runs for a read-only box, because it sits outside the read-only check.
                    this.OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Handles the KeyDown event for this control
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">KeyEventArgs</param>
        private void OnKeyDownDataControl(object sender, KeyEventArgs e)
        {
            // Handle Alt keypress to set focus to a plot in charts screen
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                // A null Text means the control has been disposed, since Dispose clears that
                // field.
                if (this.Text == null)
                {
                    return;
                }
                // Starts from the box's logical parent and then climbs the visual tree, focusing
                // the first focusable UIElement above the box.
                DependencyObject parent = this.Text.Parent;
                while (parent != null)
                {
                    UIElement element = parent as UIElement;
                    if (element != null)
                    {
                        if (element.Focusable == true)
                        {
                            element.Focus();
                            break;
                        }
                    }
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }
        }

        #endregion


        /// <summary>
        /// applies text control style.
        /// </summary>
        protected override void ApplyControlState()
        {
            // ControlType is set by SetDefinitionType, which Initialize calls before this method;
            // any other style leaves the XAML layout unchanged.
            switch (this.ControlType)
            {
                case ControlStyle.Line:
                    this.SetLineStyle();
                    break;

                case ControlStyle.Wave:
                    this.SetWaveStyle();
                    break;

                case ControlStyle.Plain:
                    this.SetPlainStyle();
                    break;

                case ControlStyle.TextUnit:
                    this.SetTextUnitStyle();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Puts the label on its own top row spanning three columns, with the status image and box
        /// two rows below and the unit one row lower still.
        /// </summary>
        private void SetWaveStyle()
        {
            this.Label.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(this.Label, 1);
            Grid.SetRow(this.Label, 0);
            Grid.SetColumnSpan(this.Label, 3);

            Grid.SetColumn(this.StatusImage, 0);
            Grid.SetRow(this.StatusImage, 2);
            Grid.SetColumn(this.Text, 1);
            Grid.SetRow(this.Text, 2);
            Grid.SetColumn(this.UnitLabel, 2);
            Grid.SetRow(this.UnitLabel, 3);
            // A positive MaxLength from the definition caps how many characters the box accepts;
            // otherwise the box keeps its current limit.
            this.Text.MaxLength = this.Definition.MaxLength > 0 ? this.Definition.MaxLength : this.Text.MaxLength;
            // A positive MaxWidth sets the label width; otherwise the label keeps its current
            // width.
            this.Label.Width = this.Definition.MaxWidth > 0 ? this.Definition.MaxWidth : this.Label.Width;
        }

        /// <summary>
        /// Lays out label, status image, box and unit left to right in a single row, with a fixed
        /// label width of 230.
        /// </summary>
        private void SetLineStyle()
        {
            this.Label.Width = 230;

            Grid.SetColumn(this.Label, 0);
            Grid.SetRow(this.Label, 0);
            Grid.SetColumn(this.StatusImage, 1);
            Grid.SetRow(this.StatusImage, 0);
            Grid.SetColumn(this.Text, 2);
            Grid.SetRow(this.Text, 0);
            Grid.SetColumn(this.UnitLabel, 3);
            Grid.SetRow(this.UnitLabel, 0);
        }

        /// <summary>
        /// Shows only the box and its unit: the label and status image are collapsed, and column 1
        /// is left empty.
        /// </summary>
        private void SetTextUnitStyle()
        {
            this.Label.Visibility = Visibility.Collapsed;
            this.StatusImage.Visibility = System.Windows.Visibility.Collapsed;
            Grid.SetColumn(this.Text, 0);
            Grid.SetRow(this.Text, 0);
            Grid.SetColumn(this.UnitLabel, 2);
            Grid.SetRow(this.UnitLabel, 0);
        }

        /// <summary>
        /// Hides the label and puts the status image, indented 10 units, in front of the box.
        /// </summary>
        private void SetPlainStyle()
        {
            this.Label.Visibility = Visibility.Collapsed;
            this.StatusImage.Margin = new Thickness(10, 0, 0, 0);
            Grid.SetColumn(this.Text, 1);
            Grid.SetRow(this.Text, 0);
            Grid.SetColumn(this.StatusImage, 0);
            Grid.SetRow(this.StatusImage, 0);
            Grid.SetColumn(this.UnitLabel, 2);
            Grid.SetRow(this.UnitLabel, 0);
        }

        /// <summary>
        /// Initializes the widget
        /// </summary>
        public override void Initialize()
        {
            // The base setup runs first because the checks below depend on Device, Definition and
            // DataItem.
            base.Initialize();

            // On a missing device, package, definition or data item, initialization stops after
            // logging, and no events are subscribed.
            if (this.Device == null || this.Device.Package == null || this.Definition == null)
            {
                this.Logger.Error("TextControl :: Initialize : Failed to initialize. Device or Definition is Null", LogType.FileOnly);
                return;
            }

            if (this.DataItem == null)
            {
                this.Logger.Error("TextControl :: Initialize : Failed to initialize dataitem. DataItem is Null", LogType.FileOnly);
                return;
            }

            // Each newly initialized control treats its value as not yet read until OnTextChanged
            // or OnLostFocus classifies it.
            this.DataItem.Status = IOStatus.InvalidOrRead;

            // Every property change on the item is routed to the UI thread, and Dispose removes
            // this handler.
            this.DataItem.PropertyChanged += new PropertyChangedEventHandler(OnTextDataItemPropertyChanged);
            // Both the grid and the box itself take the definition's enabled state.
            this.Enabled = this.Definition.Enabled;
            this.Text.IsEnabled = this.Definition.Enabled;

            this._ToolTip = new ToolTip();
            this._ToolTip.Visibility = Visibility.Collapsed;
            // The tooltip comes from the control definition's description first and the item
            // definition's description second, both resolved through the controller's resource
            // provider.
            if (this.Controller != null && this.Controller.ResourceProvider != null && !string.IsNullOrEmpty(this.Definition.Description))
            {
                this.Text.ToolTip = this.Controller.ResourceProvider.GetString(this.Definition.Description);
            }
            else if (this.Controller != null && this.Controller.ResourceProvider != null && !string.IsNullOrEmpty(this.DataItem.Definition.Description))
            {
                this.Text.ToolTip = this.Controller.ResourceProvider.GetString(this.DataItem.Definition.Description);
            }
            else
            {
                // Without a resource provider the empty fallback tooltip goes to the box when
                // there is no description, or to the status image when there is a description but
                // no error description.
                if (string.IsNullOrEmpty(this.Definition.Description))
                {
                    this.Text.ToolTip = this._ToolTip;
                }
                else if (string.IsNullOrEmpty(this.Definition.ErrorDescription))
                {
                    this.StatusImage.ToolTip = this._ToolTip;
                }
            }

            this.SetTextAlignment();

            this.SetHorizontalAlignment();

            // Add UnitLabel
            this.UnitLabel.Visibility = !this.Definition.ShowUnit ? Visibility.Collapsed : this.UnitLabel.Visibility;

            // Set the Style for the control like Line,Wave,Plain and Textual
            this.SetDefinitionType();

            this.SetBackGround();

            // A width of -1 means no width was set, and the box then defaults to 235, or to 135
            // when the item has a unit so that the unit label fits beside it.
            if (this.Definition.Width != -1)
            {
                this.Text.Width = this.Definition.Width;
            }
            else
            {
                this.Text.Width = string.IsNullOrEmpty(this.DataItem.Definition.Unit) ? 235 : 135;
            }

            if (this.Device.ResourceProvider != null)
            {
                // Labels are refreshed whenever the language changes, and Dispose unsubscribes.
                this.Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(this.OnLanguageChanged);
            }

            this.SetMargin(this.Definition);

            // Must come after SetDefinitionType, because ApplyControlState switches on the
            // ControlType it sets.
            this.ApplyControlState();
            // Making the control its own DataContext lets the XAML bind to its properties.
            this.DataContext = this;
            this.Text.IsTabStop = true;
        }

        private void OnLanguageChanged(string culture)
        {
            // Re-applies label texts through the base control's ApplyLabels.
            this.ApplyLabels();
        }

        /// <summary>
        /// Handles property changed events to datitem.
        /// </summary>
        /// <param name="sender">datItem</param>
        /// <param name="e">argument for modifications</param>
        private void OnTextDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Item events may be raised from a non-UI thread, so processing is marshalled
            // synchronously through Invoke.
            if (this.Dispatcher.CheckAccess())
            {
                this.ProcessPropertyChanged(sender, e);
            }
            else
            {
                this.Dispatcher.Invoke(new PropertyChangedEventHandler(this.ProcessPropertyChanged), new object[] { sender, e });
            }
        }

        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The event is ignored unless it comes from a DataItem.
            DataItem item = sender as DataItem;
            if (item == null)
            {
                return;
            }

            // When a String or Packed item's user value becomes the empty string, the item counts
            // as valid user data, because an empty string is a legitimate value for those types.
            if (e.PropertyName == "UserValue" && item.UserValue != null)
            {
                if (item.Definition.DataType == "String" || item.Definition.DataType == "Packed")
                {
                    if (item.UserValue.ToString() == string.Empty)
                    {
                        this.DataItem.Status = uDPI.Common.IOStatus.ValidUserData;
                    }
                }
            }
        }

        /// <summary>
        /// Sets Text Alignment (Left/Right)
        /// </summary>
        private void SetTextAlignment()
        {
            // Without an explicit setting, string types align left and every other type aligns
            // right. "Left" selects left, and any other non-empty value selects right.
            if (string.IsNullOrEmpty(this.Definition.TextAlignment))
            {
                this.Text.TextAlignment = this.DataItem.Definition.DataType == "String" || this.DataItem.Definition.DataType == "Packed" ? TextAlignment.Left : TextAlignment.Right;
            }
            else if (this.Definition.TextAlignment == "Left")
            {
                this.Text.TextAlignment = TextAlignment.Left;
            }
            else
            {
                this.Text.TextAlignment = TextAlignment.Right;
            }
        }


        /// <summary>
        /// Sets the Horizontal Alignment 
        /// </summary>
        private void SetHorizontalAlignment()
        {
            // The match is case-sensitive, so only lowercase "right" gives right alignment; every
            // other value gives left.
            switch (this.Definition.HorizontalAlignment)
            {
                case "left":
                    this.Text.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    break;
                case "right":
                    this.Text.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    break;
                default:
                    this.Text.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    break;
            }
        }

        /// <summary>
        /// Sets the definition type (line/wave/textunit/plain)
        /// </summary>
        private void SetDefinitionType()
        {
            // The first matching type wins, so the order of these checks decides the style
            // whenever one definition type derives from another.
            if (this.Definition is WaveTextDefinition)
            {
                this.ControlType = ControlStyle.Wave;
            }
            else if (this.Definition is LineTextDefinition)
            {
                this.ControlType = ControlStyle.Line;
            }
            else if (this.Definition is TextDefinition)
            {
                this.ControlType = ControlStyle.Plain;
            }
            else
            {
                // Any definition that is none of the three text types gets the text-unit style.
                this.ControlType = ControlStyle.TextUnit;
            }
        }

        /// <summary>
        /// Control Background Color
        /// </summary>
        private void SetBackGround()
        {
            // The color string goes through BrushConverter, which accepts named colors and hex
            // forms and throws on text it cannot parse.
            if (this.Definition != null && !string.IsNullOrEmpty(this.Definition.Background))
            {
                var brushConverter = new System.Windows.Media.BrushConverter();
                Brush background = (Brush)brushConverter.ConvertFrom(this.Definition.Background);
                this.Text.Background = background;
            }
        }

        /// <summary>
        /// Marks the data item as changed by the user
        /// </summary>
        private void OnDataChanged()
        {
            // Setting IsHot is what tells OnTextChanged and OnLostFocus to treat the box content
            // as a user edit to validate and commit.
            if (this.DataItem != null)
            {
                this.DataItem.IsHot = true;
            }
        }

        /// <summary>
        /// Sets Visiblity of status image
        /// </summary>
        /// <param name="visibility">visibility of the status image</param>
        public void SetStatusVisibility(Visibility visibility)
        {
            // Calls from other threads re-invoke this method on the UI thread, where the first
            // branch applies the visibility.
            if (this.Dispatcher.CheckAccess())
            {
                this.StatusImage.Visibility = visibility;
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => this.SetStatusVisibility(visibility)));
            }
        }

        /// <summary>
        /// Validates the input
        /// </summary>
        /// <param name="text">The text that is entered by the user</param>
        /// <param name="caretIndex">The selection starting point by mouse drag or pointer position</param>
        /// <returns>A boolean value, which indicates inout is in correct datatype or not.</returns>
        private bool ValidateControlInput(string text, int caretIndex)
        {
            // The result is true when the input must be blocked, because callers assign it to
            // Handled. A missing item or device therefore allows any input.
            bool isValidCharacter = false;
            if (this.DataItem == null || this.Device == null)
            {
                this.Logger.Error("TextControl :: ValidateControlInput : Failed to validate control input. DataItem or Device is Null", LogType.FileOnly);
                return isValidCharacter;
            }

            // A missing definition or data type also returns false and allows any input.
            if (this.DataItem.Definition != null && this.DataItem.Definition.DataType != null)
            {
                switch (this.DataItem.Definition.DataType)
                {
                    // Unsigned types accept digits only; no range check happens here, so overflow
                    // is caught only at commit time by ConvertValueToNativeType.
                    case "Byte":
                    case "UInt16":
                    case "UInt24":
                    case "UInt32":
                    case "UInt64":
                        isValidCharacter = this.ValidateIntegerType(text);
                        break;

                    case "Float":
                    case "Double":
                        isValidCharacter = this.ValidateFloatType(text);
                        break;

                    case "String":
                    case "Packed":
                        isValidCharacter = this.ValidateStringType(text);
                        break;

                    // Signed types are checked against the whole resulting text, which is why the
                    // caret position is passed on.
                    case "Int8":
                    case "Int16":
                    case "Int24":
                    case "Int32":
                    case "Int64":
                        isValidCharacter = this.ValidateSignedIntergerType(text, caretIndex);
                        break;
                    default:
                        // Any unlisted data type, such as Bool or Date, falls back to the
                        // digits-only rule.
                        isValidCharacter = this.ValidateIntegerType(text);
                        break;
                }
            }

            return isValidCharacter;
        }

        /// <summary>
        /// Validates the string type content
        /// </summary>
        /// <param name="text">The text that is entered by the user</param>
        /// <returns>A boolean value, which indicates inout is in correct datatype or not.</returns>
        private bool ValidateStringType(string text)
        {
            // Blocks by default and lets through text made only of ASCII letters and digits. For
            // example, "a" and "7" pass, while "_" or a space are blocked unless a format
            // validator below allows them.
            bool result = true;
            Regex regex = new Regex("^[A-Za-z0-9]+$");
            if (regex.IsMatch(text))
            {
                result = false;
            }

            // An ascii or packedascii format validator widens the allowed set.
            if (this.DataItem.Definition != null && this.DataItem.Definition.Children.Count > 0)
            {
                foreach (IConfigurationElement element in this.DataItem.Definition.Children)
                {
                    ValidatorDefinition definition = (ValidatorDefinition)element;
                    if (definition == null)
                    {
                        this.Logger.Error(string.Format("TextControl :: ValidateStringType : Failed to get Validator definition from validators for text {0}. TextBox is Null", text), LogType.FileOnly);
                        continue;
                    }

                    if (definition is FormatValidatorDefinition)
                    {
                        if ((definition as FormatValidatorDefinition).Format == "packedascii" || (definition as FormatValidatorDefinition).Format == "ascii")
                        {
                            // The listed classes plus \W match every ASCII character, and also the
                            // empty string. Letters outside A-Z that .NET counts as word
                            // characters, such as accented ones, are neither listed nor \W and
                            // stay blocked.
                            Regex packedAsciiMatch = new Regex(@"^[a-zA-Z0-9_\s\.\W+]*$");
                            if (packedAsciiMatch.IsMatch(text))
                            {
                                result = false;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the float type content
        /// </summary>
        /// <param name="text">The text that is entered by the user</param>
        /// <returns>A boolean value, which indicates inout is in correct datatype or not.</returns>
        private bool ValidateFloatType(string text)
        {
            bool validCharacter = true;
            // The decimal separator comes from the current culture, so a comma is accepted instead
            // of a period when the culture uses one.
            string seperator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Uses the negative pattern when either the typed text or the existing text starts
            // with a minus sign. For example, with existing "3" and typed "-", the string "-3"
            // matches and the input is allowed.
            if (text.StartsWith("-") || this.Text.Text.StartsWith("-"))
            {
                Regex regex = new Regex(string.Format(@"^-[0-9]*(?:\{0}[0-9]*)?$", seperator));
                // Handles a minus typed in front of the existing text, since the minus is
                // prepended here and not inserted at the caret.
                validCharacter = (text.StartsWith("-") && regex.IsMatch(text + this.Text.Text)) ? false : validCharacter;
                // Handles characters appended at the end. For example, existing "-1.5" plus "."
                // gives "-1.5.", which fails, and the input is blocked.
                validCharacter = regex.IsMatch(this.Text.Text + text) ? false : validCharacter;
            }
            else
            {
                // Accepts digits with at most one separator followed by more digits. For example,
                // existing "12" plus "." with a period separator gives "12.", which matches and is
                // allowed.
                Regex regex = new Regex(string.Format(@"^[0-9]*(?:\{0}[0-9]*)?$", seperator));
                // The typed text alone matching also allows it, so a digit inserted mid-text
                // passes even though the check appends it at the end.
                validCharacter = (regex.IsMatch(this.Text.Text + text) || regex.IsMatch(text)) ? false : validCharacter;
            }

            return validCharacter;
        }

        /// <summary>
        /// Validates the integer type content
        /// </summary>
        /// <param name="text">The text that is entered by the user</param>
        /// <returns>A boolean value, which indicates inout is in correct datatype or not.</returns>
        private bool ValidateIntegerType(string text)
        {
            bool validCharacter = true;
            // Digits only, checked on the typed text alone. A pasted "123" passes and "12a" is
            // blocked.
            Regex regex = new Regex("^[0-9]*$");
            validCharacter = regex.IsMatch(text) ? false : validCharacter;

            return validCharacter;
        }

        /// <summary>
        /// Validates the signed integer type content
        /// </summary>
        /// <param name="text">The text that is entered by the user</param>
        /// <param name="caretIndex">The selection starting point by mouse drag or pointer position</param>
        /// <returns>A boolean value, which indicates inout is in correct datatype or not.</returns>
        private bool ValidateSignedIntergerType(string text, int caretIndex)
        {
            // An empty box accepts an optional leading minus followed by digits, so "-" or "-5"
            // can start a value.
            if (string.IsNullOrEmpty(this.Text.Text))
            {
                bool validCharacter = true;
                Regex regex = new Regex("^-?[0-9]*$");
                validCharacter = regex.IsMatch(text) ? false : validCharacter;
                return validCharacter;
            }

            long newValue = 0;
            // Otherwise the input is inserted at the caret and the whole result must parse as a
            // long. For example, "12" with "-" at index 1 gives "1-2", which fails to parse and is
            // blocked. A result beyond the long range also fails to parse and is blocked.
            if (long.TryParse(this.Text.Text.Insert(caretIndex, text), out newValue))
            {
                // Blocks a zero with a minus sign. For example, "0" with "-" at index 0 gives
                // "-0", which parses to 0, and typed text "-" makes it blocked. Existing "-" plus
                // "0" is blocked the same way.
                if (newValue == 0)
                {
                    if (this.Text.Text.Contains("-") || text.Equals("-"))
                    {
                        return true;
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Convert device value to data provider native type.
        /// </summary>
        /// <param name="dataType">data type in string</param>
        /// <param name="sourceData">value to be converted</param>
        /// <param name="value">out the converted value</param>
        /// <returns>returns if convert is possible or not</returns>
        private bool ConvertValueToNativeType(string dataType, object sourceData, out object value)
        {
            // Unknown data types return true with the source value unchanged, so they are always
            // treated as convertible.
            bool result = true;
            value = sourceData;

            switch (dataType)
            {
                case "Bool":
                    // Bool accepts "0" and "1" as well as the text bool.TryParse recognizes, such
                    // as "True" or "false".
                    if (sourceData.ToString() == "0" || sourceData.ToString() == "1")
                    {
                        value = sourceData.ToString() == "0" ? false : true;
                    }
                    else
                    {
                        bool b = false;
                        result = bool.TryParse(sourceData.ToString(), out b);
                        if (!result)
                        {
                            break;
                        }

                        value = b;
                    }

                    break;
                case "String":
                case "Packed":
                    // String and Packed values always succeed and become their string form.
                    value = sourceData.ToString();
                    break;
                case "Byte":
                    byte bt = 0;
                    // Byte range is 0 to 255, so "256" fails and the value stays the original
                    // text.
                    result = byte.TryParse(sourceData.ToString(), out bt);
                    if (!result)
                    {
                        break;
                    }

                    value = bt;
                    break;
                case "Double":
                    double db = 0;
                    // Uses the current culture for the decimal separator, matching the culture
                    // that ValidateFloatType used for input.
                    result = double.TryParse(sourceData.ToString(), out db);
                    if (result)
                    {
                        value = db;
                    }
                    else
                    {
                        this._Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to double formate.", LogType.FileOnly);
                    }

                    break;
                case "Float":
                    float fd = 0;
                    result = float.TryParse(sourceData.ToString(), out fd);
                    if (result)
                    {
                        value = fd;
                    }
                    else
                    {
                        this._Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to float formate.", LogType.FileOnly);
                    }

                    break;
                case "Int16":
                    short si = 0;
                    result = short.TryParse(sourceData.ToString(), out si);
                    if (result)
                    {
                        value = si;
                    }
                    else
                    {
                        this._Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.", LogType.FileOnly);
                    }

                    break;
                // Int24 is parsed with the full Int32 range, so any value an int can hold passes
                // here.
                case "Int24":
                case "Int32":
                    int i = 0;
                    result = int.TryParse(sourceData.ToString(), out i);
                    if (result)
                    {
                        value = i;
                    }
                    else
                    {
                        this._Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.", LogType.FileOnly);
                    }

                    break;
                case "Int64":
                    long lg = 0;
                    result = long.TryParse(sourceData.ToString(), out lg);
                    if (result)
                    {
                        value = lg;
                    }
                    else
                    {
                        this._Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.", LogType.FileOnly);
                    }

                    break;
                case "UInt16":
                    ushort bsi = 0;
                    result = ushort.TryParse(sourceData.ToString(), out bsi);
                    if (result)
                    {
                        value = bsi;
                    }
                    else
                    {
                        this._Log.Info("TextControl :: ConvertValueToNativeType : Value is not converted to Integer formate.", LogType.FileOnly);
                    }

                    break;
                // UInt24 shares the UInt32 range in the same way.
                case "UInt24":
                case "UInt32":
                    uint ui = 0;
                    result = uint.TryParse(sourceData.ToString(), out ui);
                    if (!result)
                    {
                        break;
                    }

                    value = ui;
                    break;
                case "UInt64":
                    ulong ulg = 0;
                    result = ulong.TryParse(sourceData.ToString(), out ulg);
                    if (!result)
                    {
                        break;
                    }

                    value = ulg;
                    break;
                // Int8 is range checked as sbyte, from -128 to 127.
                case "Int8":
                    sbyte sint = 0;
                    result = sbyte.TryParse(sourceData.ToString(), out sint);
                    if (!result)
                    {
                        break;
                    }

                    value = sint;
                    break;
                case "Date":
                    // Date values pass through unchanged without parsing.
                    value = sourceData;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Detaches everything this control subscribed to so that the text box, data item and
        /// resource provider do not keep it alive, then clears the named parts.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Removing with a new delegate works because delegate removal matches on target
                // and method; these removals must run before Text is set to null below.
                this.Text.LostFocus -= new System.Windows.RoutedEventHandler(this.OnLostFocus);
                this.Text.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(this.OnPreviewKeyDown);
                this.Text.KeyUp -= new KeyEventHandler(OnKeyUp);
                this.Text.KeyDown -= new KeyEventHandler(OnKeyDown);
                this.Text.PreviewTextInput -= new TextCompositionEventHandler(OnPreviewTextInput);
                this.Text.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler(OnPreviewMouseDown);
                this.Text.TextChanged -= new TextChangedEventHandler(OnTextChanged);
                // Clearing the Text binding stops the box from updating its source after disposal.
                BindingOperations.ClearBinding(this.Text, TextBox.TextProperty);

                if (this.TextGrid != null)
                {
                    // Each name is unregistered from the control's name scope before its field is
                    // cleared; the TextGrid check keeps a second Dispose from unregistering names
                    // again.
                    this.UnregisterName("StatusImage");
                    this.StatusImage = null;
                    this.UnregisterName("Text");
                    this.Text = null;
                    this.UnregisterName("TextGrid");
                    this.TextGrid = null;
                }

                if (this.DataItem != null)
                {
                    // Mirrors the subscription made in Initialize; an item that never got that
                    // subscription is unaffected by the removal.
                    this.DataItem.PropertyChanged -= new PropertyChangedEventHandler(this.OnTextDataItemPropertyChanged);
                }

                if (this.Device != null && this.Device.ResourceProvider != null)
                {
                    this.Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(this.OnLanguageChanged);
                }
            }

            // The base disposal runs last, after this control has released its own subscriptions
            // and parts.
            base.Dispose(disposable);
        }

        #endregion Private Methods
    }
}
