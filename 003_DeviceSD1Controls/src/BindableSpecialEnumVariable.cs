/*
 * Rebuilds the enumeration's item list and, for items that name a special enum, takes the item
 * text from a value read off the device. RefreshEnumItems first reads the enumeration's
 * rememberable item at high priority, and all further work runs in that read's callback. Each
 * child definition that passes its IncludeIf feature check becomes an EnumItem. Items with a
 * SpecialEnumName get their text from a second device read; the others get localized label text.
 * Afterwards a selection no longer in the list is dropped, and the value read at the start is
 * written back to the rememberable item.
 */
using System;
using System.Linq;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Localization;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    public class BindableSpecialEnumVariable : EnumDataItem
    {
        #region public Methods

        public BindableSpecialEnumVariable(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            // The base EnumDataItem constructor calls AttachEnumeration, which dispatches to the
            // RefreshEnumItems override below, so that override runs before this line.
            _Log = logger;
        }

        /// <summary>
        /// Method to refresh enum items if DD is changed.
        /// </summary>
        public override void RefreshEnumItems()
        {
            // Written by the first read's callback and used at the end of that callback for the
            // write-back; it stays null when no result comes back.
            object rememberableItemValue = null;

            if (_EnumerationDefinition == null || _Device == null)
            {
                return;
            }

            // When RememberableItem is empty, this list stays empty but the read is still issued,
            // because the list is rebuilt only inside its callback.
            DpiList<ReadSpecifier> itemsToRead = new DpiList<ReadSpecifier>();
            if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
            {
                itemsToRead.Add(new ReadSpecifier(_EnumerationDefinition.RememberableItem));
            }

            _Device.Read(new OperationContext()
            {
                Priority = uDPI.Core.Priorities.High,
                OperationMode = _OperationMode,
            }, itemsToRead, delegate(DpiList<ReadResult> readResponse)
            {
                if (readResponse != null)
                {
                    // Only one specifier was requested, so the first result is the rememberable
                    // item's value.
                    ReadResult enumResult = readResponse.FirstOrDefault();
                    if (enumResult != null)
                        rememberableItemValue = enumResult.GetValue();
                }

                if (_EnumerationDefinition != null)
                {
                    // iterate through the enumeration definition and then create enum item and add it to Enumeration collection
                    foreach (IConfigurationElement childItem in _EnumerationDefinition.Children)
                    {
                        EnumItemDefinition enumItemDefinition = (EnumItemDefinition)childItem;
                        if (enumItemDefinition != null)
                        {
                            if (string.IsNullOrEmpty(enumItemDefinition.IncludeIf) || _Device.IsFeatureSetMatch(enumItemDefinition.IncludeIf))
                            {
                                if (_Definition != null)
                                {
                                    object unitValue = enumItemDefinition.Value;
                                    // Converts the definition's string value to the variable's
                                    // data type, for example DataType "Int16" with Value "3" gives
                                    // int 3, and "Bool" with "abc" gives false.
                                    SetUnitValue(_Definition.DataType, enumItemDefinition.Value, out unitValue);

                                    string text = string.Empty;
                                    if (!string.IsNullOrEmpty(enumItemDefinition.SpecialEnumName))
                                    {
                                        DpiList<ReadSpecifier> specialNames = new DpiList<ReadSpecifier>();
                                        specialNames.Add(new ReadSpecifier(enumItemDefinition.SpecialEnumName));

                                        // Nested read whose callback adds the special item;
                                        // unitValue and text are captured from this loop pass.
                                        _Device.Read(new OperationContext()
                                        {
                                            OperationMode = _OperationMode,
                                        }, specialNames, delegate(DpiList<ReadResult> readCompleted)
                                        {
                                            if (_Device != null && readCompleted != null)
                                            {
                                                foreach (ReadSpecifier name in specialNames)
                                                {
                                                    if (_EnumerationDefinition == null)
                                                    {
                                                        _Log.Error("BindableSpecialEnumVariable :: ReadAsync : EnumerationDefinition is Null", LogType.API);
                                                        // Every return in this callback ends the whole
                                                        // callback, so the remaining names are skipped too.
                                                        return;
                                                    }
                                                    // The name passed here is the SpecialEnumName that
                                                    // was requested, not the item's own name.
                                                    var definition = _EnumerationDefinition.GetItemMatchingName(name.Name);
                                                    if (definition == null)
                                                        return;

                                                    ReadResult enumItem = readCompleted.Find(R => R.Name.Equals(definition.SpecialEnumName));
                                                    if (enumItem != null)
                                                    {
                                                        object specialData = enumItem.GetValue();
                                                        ReadResult parentEnumItem = readCompleted.Find(R => R.Name.Equals(definition.Name));

                                                        // The item is added only when results for both the
                                                        // special name and the item name are present and the
                                                        // item-name result has a non-null value.
                                                        if (parentEnumItem == null || parentEnumItem.GetValue() == null)
                                                        {
                                                            _Log.Error("BindableSpecialEnumVariable::RefreshEnumItems:Read Response Resultcollection value is Null", LogType.API);
                                                            return;
                                                        }


                                                        if (specialData != null)
                                                        {
                                                            text = specialData.ToString();
                                                            if (definition != null && !string.IsNullOrEmpty(definition.PrefixLabel))
                                                            {
                                                                // Prefix is used as it stands, not localized, for
                                                                // example PrefixLabel "Ch" and a read value of 5
                                                                // give "Ch 5".
                                                                text = string.Format("{0} {1}", definition.PrefixLabel, text);
                                                            }

                                                            EnumItem item = new EnumItem(definition.Name, unitValue, text, _Log);
                                                            AddEnumItem(item);
                                                        }
                                                    }
                                                }
                                            }
                                        }, null, null);
                                    }
                                    else
                                    {
                                        if (_ResourceProvider == null)
                                        {
                                            _Log.Error("BindableSpecialEnumVariable::RefreshEnumItems:Resource Provider is Null", LogType.API);
                                            // This return leaves the outer callback, so later
                                            // items, the selection check and the write-back are
                                            // all skipped.
                                            return;
                                        }

                                        text = _ResourceProvider.GetString(enumItemDefinition.Label);
                                        if (!string.IsNullOrEmpty(enumItemDefinition.PrefixLabel))
                                        {
                                            // Unlike the base RefreshEnumItems, the prefix here is
                                            // not looked up through the resource provider, and a
                                            // single space is used instead of the definition's
                                            // Delimiter.
                                            text = string.Format("{0} {1}", enumItemDefinition.PrefixLabel, text);
                                        }

                                        EnumItem item = new EnumItem(enumItemDefinition.Name, unitValue, text, _Log);
                                        AddEnumItem(item);
                                    }

                                }
                            }
                        }
                    }

                    // Drops a selection the rebuilt Enumeration no longer contains, so the view is
                    // not left pointing at a stale item.
                    if (CurrentEnumDataValue != null && !Enumeration.Contains(CurrentEnumDataValue))
                    {
                        CurrentEnumDataValue = null;
                    }

                    if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
                    {
                        DpiList<WriteSpecifier> rememberDevice = new DpiList<WriteSpecifier>();
                        var rememberableItemDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(_EnumerationDefinition.RememberableItem);
                        // No variable definition means no data type for the write, so the
                        // write-back is skipped.
                        if (rememberableItemDefinition == null)
                            return;

                        // Wraps the value read at the start, which may be null, in a DataValue of
                        // the rememberable variable's configured type, then writes it back to the
                        // same item.
                        uDPI.DataTypes.DataValues.DataValue newValue = uDPI.DataTypes.DataValues.DataValue.GetDataValue(uDPI.Util.DPIUtility.GetDataType(rememberableItemDefinition.DataType), rememberableItemValue);
                        rememberDevice.Add(new WriteSpecifier(_EnumerationDefinition.RememberableItem, newValue));
                        // The write result is ignored; the callback body is empty.
                        _Device.Write(new OperationContext()
                                      {
                            OperationMode = _OperationMode,
                        }, rememberDevice, delegate(DpiList<WriteResult> writeResponse)
                        {

                        }, null, null);
                    }
                }
            }, null, null);
        }

        #endregion
    }
}
