/*
 * Keeps the "ZeroSpanCalibration" control's enabled state in step with the boolean "zero_span_bit"
 * data item. After each write, it reads the item's value as text and parses it as a Boolean. It
 * then enables or disables the calibration control to match, clears the check box's text
 * background and stores the parsed value back into the item as a settled, good value. On widget
 * activation, it disables the calibration control and unchecks the box. UI changes run on the
 * check box's dispatcher thread, either directly when already on it or queued with BeginInvoke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeviceSD1.Controls;

using uDPI.UI.Mediators;
using uDPI.UI;
using uDPI.DataTypes;
using uDPI.Data;
using uDPI.Log;
using uDPI.Common;

namespace DeviceSD1.BL
{
    internal class ZeroInitializationMediator : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        public ZeroInitializationMediator(string name, IWidgetController deviceWidget, ILogger logger) : base(name, deviceWidget, logger) { }

        /// <summary>
        /// Runs after a write completes; the write results in eventArgs are not read, and only the
        /// current state of the bound item is used.
        /// </summary>
        public override void OnPostWriteAction(object source, WriteResultItemsEventArgs eventArgs)
        {
            if (_WidgetController == null || _WidgetController.BindableItemCollection == null)
            {
                _Log.Error("ZeroInitializationMediator::OnPostWriteAction:_WidgetController or _WidgetController.BindableItemCollection is null", LogType.ERROR_LOG);
                return;
            }

            // The item is looked up by name through the collection indexer; a null value stops the
            // handler before any control is changed.
            if (_WidgetController.BindableItemCollection["zero_span_bit"].Value == null)
            {
                _Log.Error("ZeroInitializationMediator::OnPostWriteAction: zero_span_bit value is null", LogType.ERROR_LOG);
                return;
            }

            Boolean value = false;
            // Boolean.TryParse accepts "True" or "false" in any letter case, with surrounding
            // white space; text such as "1" fails to parse and stops the handler here.
            if (!Boolean.TryParse(_WidgetController.BindableItemCollection["zero_span_bit"].Value.ToString(), out value))
            {
                _Log.Error("ZeroInitializationMediator::OnPostWriteAction:Failed to parse the value into Int type, return null", LogType.ERROR_LOG);
                return;
            }

            IControl zeroCalibrationControl = null;
            IControl zeroSpanBitControl = null;

            // True branch: the calibration control is enabled before the check box lookup, so it
            // stays enabled even if a later step returns early.
            if (value) //if true
            {
                zeroCalibrationControl = _WidgetController.GetControl("ZeroSpanCalibration");
                if (zeroCalibrationControl == null)
                {
                    _Log.Error("ZeroInitializationMediator::OnPostWriteAction:zeroCalibrationControl is null", LogType.ERROR_LOG);
                    return;
                }

                zeroCalibrationControl.Enabled = true;

                zeroSpanBitControl = _WidgetController.GetControl("zero_span_bit");
                if (zeroSpanBitControl == null)
                {
                    _Log.Error("ZeroInitializationMediator::OnPostWriteAction:zeroSpanBitControl is null", LogType.ERROR_LOG);
                    return;
                }


                // Only a LocalCheckBoxControl gets its background reset and the data item updated;
                // for any other control type the method ends after changing the enabled state.
                if (zeroSpanBitControl is LocalCheckBoxControl)
                {
                    LocalCheckBoxControl controlzero = zeroSpanBitControl as LocalCheckBoxControl;
                    if (controlzero == null)
                    {
                        _Log.Error("ZeroInitializationMediator::OnPostWriteAction:control is null", LogType.ERROR_LOG);
                        return;
                    }

                    // CheckAccess is true only on the control's UI thread; otherwise BeginInvoke
                    // queues the work, so SetStatus runs some time after this method has returned.
                    if (controlzero.Dispatcher.CheckAccess() == true)
                    {
                        controlzero.txtblock.Background = Brushes.Transparent;
                        SetStatus(true);
                    }
                    else
                        controlzero.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            controlzero.txtblock.Background = Brushes.Transparent;
                            SetStatus(true);
                        }));
                }
            }
            else //if false
            {
                // Mirrors the true branch, except that the calibration control is disabled and
                // false is stored.
                zeroCalibrationControl = _WidgetController.GetControl("ZeroSpanCalibration");
                if (zeroCalibrationControl == null)
                {
                    _Log.Error("ZeroInitializationMediator::OnPostWriteAction:zeroCalibrationControl is null", LogType.ERROR_LOG);
                    return;
                }

                zeroCalibrationControl.Enabled = false;

                zeroSpanBitControl = _WidgetController.GetControl("zero_span_bit");
                if (zeroSpanBitControl == null)
                {
                    _Log.Error("ZeroInitializationMediator::OnPostWriteAction:zeroSpanBitControl is null", LogType.ERROR_LOG);
                    return;
                }


                if (zeroSpanBitControl is LocalCheckBoxControl)
                {
                    LocalCheckBoxControl controlzero = zeroSpanBitControl as LocalCheckBoxControl;
                    if (controlzero == null)
                    {
                        _Log.Error("ZeroInitializationMediator::OnPostWriteAction:control is null", LogType.ERROR_LOG);
                        return;
                    }

                    if (controlzero.Dispatcher.CheckAccess() == true)
                    {
                        controlzero.txtblock.Background = Brushes.Transparent;
                        SetStatus(false);
                    }
                    else
                        controlzero.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            controlzero.txtblock.Background = Brushes.Transparent;
                            SetStatus(false);
                        }));
                }
            }

        }

        /// <summary>
        /// Stores the parsed bit into the "zero_span_bit" item as a settled value, so user and
        /// device values agree and the item no longer counts as pending.
        /// </summary>
        private void SetStatus(bool value)
        {
            if (_WidgetController == null)
            {
                _Log.Error("ZeroInitializationMediator::OnPostWriteAction:_WidgetController is null", LogType.ERROR_LOG);
                return;
            }

            // If the item is missing or is not a DataItem, the cast gives null and nothing is
            // updated.
            DataItem dataItem = _WidgetController.BindableItemCollection["zero_span_bit"] as DataItem;
            if (dataItem == null)
            {
                _Log.Error("ZeroInitializationMediator::OnPostWriteAction:Failed get zero_span_bit data item.", LogType.ERROR_LOG);
                return;
            }

            // The chained assignment writes the same value to UserValue and then DeviceValue; for
            // example true leaves both equal to true.
            dataItem.DeviceValue = dataItem.UserValue = value;
            dataItem.IsHot = false;
            dataItem.Status = IOStatus.StatusGood;

        }

        /// <summary>
        /// Resets the zero/span state each time the widget is activated: calibration disabled and
        /// check box unchecked.
        /// </summary>
        public override void OnWidgetActivate()
        {
            if (_WidgetController == null)
            {
                _Log.Error("ZeroInitializationMediator::OnPostWriteAction:_WidgetController is null", LogType.ERROR_LOG);
                return;
            }

            // A missing calibration control is skipped here instead of stopping the method, so the
            // check box is still reset.
            IControl zeroCalibrationControl = _WidgetController.GetControl("ZeroSpanCalibration");
            if (zeroCalibrationControl != null)
            {
                zeroCalibrationControl.Enabled = false;
            }

            DataItem dataItem = _WidgetController.BindableItemCollection["zero_span_bit"] as DataItem;
            if (dataItem != null)
            {
                LocalCheckBoxControl controlzero = _WidgetController.GetControl("zero_span_bit") as LocalCheckBoxControl;
                if (controlzero != null)
                {
                    // IsChecked is set without a dispatcher check, while the background change
                    // below is guarded by one.
                    controlzero.CheckBoxText.IsChecked = false;
                    dataItem.Status = IOStatus.StatusGood;

                    // Only when this runs on the control's thread are the background and IsHot
                    // reset; on any other thread both are left unchanged and are not queued.
                    if (controlzero.Dispatcher.CheckAccess() == true)
                    {
                        controlzero.txtblock.Background = Brushes.Transparent;
                        dataItem.IsHot = false;
                    }
                }
            }

        }

        /// <summary>
        /// Explicit interface member that returns the base class Name.
        /// </summary>
        string IWidgetMediator.Name 
        {
            get { return Name; }
        }

        /// <summary>
        /// Explicit IDisposable member that forwards to the base class Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
}
