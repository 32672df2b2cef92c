/*
 * Collects the offline values of a set of export items into a DtmVariables list named
 * "DeviceVariables" and completes the job's asynchronous result with it. Execute walks the values
 * of the export map and looks up each name in the offline device's configuration. It chooses an
 * FdtDataType from the definition and reads the item in offline mode, blocking on each read's wait
 * handle so items are read one at a time. The read callback converts the string value into a typed
 * DtmVariable, tags it with the application domain and adds it to the list. Items whose definition
 * is missing, whose read fails or whose value yields no variable are left out.
 */
using System;
using System.Collections.Generic;
using uDPI.Device;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDPI.DataTypes;
using uDPI.Common;
using uDPI.Delegates;
using uDTM.DataTypes;
using OperationMode = uDPI.Common.OperationMode;
using FdtDataType = uDTM.DataTypes.FdtDataType;

namespace DeviceSD1.DTMBO.Jobs
{
    public class JobGetParameters : Job
    {
        #region private members
        /// <summary>
        /// Logger object
        /// </summary>
        private ILogger _Logger = null;


        /// <summary>
        /// Offline Device
        /// </summary>
        private IServerDevice _OfflineDevice;

        /// <summary>
        /// Application Domain
        /// </summary>
        private String _ApplicationDomain = String.Empty;

        /// <summary>
        /// Export Map
        /// </summary>
        private Dictionary<String, String> _ExportItemMap = null;

        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public JobGetParameters(IJobManager jobManager, String applicationDomain, Dictionary<String, String> exportItemMap, IServerDevice offlineDevice, ILogger logger)
            : base(jobManager)
        {
            // Only the values of exportItemMap are used by Execute, each as a variable name to
            // look up. A null or empty map makes the job complete with an empty result.
            _ApplicationDomain = applicationDomain;
            _OfflineDevice = offlineDevice;
            _Logger = logger;
            _ExportItemMap = exportItemMap;
        }
        #endregion

        #region protected members
        /// <summary>
        /// Execute operation
        /// </summary>
        protected override void Execute()
        {
            #region initialize

            // The result object is created before validation, so each early exit still completes
            // with a named DtmVariables. Its DtmVariable list stays null on those exits.
            DtmVariables loadData = new DtmVariables() { Name = "DeviceVariables" };
            
            if (_OfflineDevice == null || _OfflineDevice.FDADeviceConfiguration == null)
            {
                _Logger.Error("JobGetParameters::GetDtmVariables:Failed to get device parameters. Device object is null");
                ((AsyncOperation<object>)_AsyncResult).Complete(loadData);
                return;
            }

            if (_ExportItemMap == null || _ExportItemMap.Count == 0)
            {
                _Logger.Error("JobGetParameters::GetDtmVariables:Failed to get device parameters. No Export Items available");
                ((AsyncOperation<object>)_AsyncResult).Complete(loadData);
                return;
            }
            
            // The list is created only once both checks pass. A result completed by an early exit
            // therefore carries a null list, while one completed after the loop carries a list,
            // possibly empty.
            loadData.DtmVariable = new List<DtmVariable>();
            // Counts every map value visited, null values included, so after the loop it always
            // equals the map's value count.
            int exportItemCount = 0;
            #endregion

            #region DtmVariable

            foreach (String item in _ExportItemMap.Values)
            {
                exportItemCount++;
                // Null names are counted but neither looked up nor read.
                if (item != null)
                {
                    #region Get VariableDefinition
                    VariableDefinition varDefinition = _OfflineDevice.FDADeviceConfiguration.GetVariableDefinition(item);
                    if (varDefinition == null)
                    {
                        // A missing definition skips the item. When that item is the last value,
                        // the result is completed here using the same count test as after the
                        // loop.
                        if (_ExportItemMap.Values.Count == exportItemCount)
                        {
                            ((AsyncOperation<object>)_AsyncResult).Complete(loadData);
                        }
                        _Logger.Error(String.Format("JobGetParameters::AddExportedVariables : Variable Definition is null for the item {0}", item));
                        continue;
                    }

                    //get the itemname and datatype
                    String itemName = varDefinition.Name;
                    // A definition with an Enum reference is treated as Enumerator regardless of
                    // its DataType; otherwise the DataType string is mapped by
                    // Extension.GetFdtDataType.
                    FdtDataType dataType = varDefinition.Enum != null ? FdtDataType.Enumerator : Extension.GetFdtDataType(varDefinition.DataType);

                    //initialize
                    Object value = null;

                    #endregion Get VariableDefinition
                    #region Read the parameter using Dtm for the given item
                    // Each item gets its own single-entry read. itemName, varDefinition and value
                    // are declared inside the loop, so every callback works with its own item's
                    // variables.
                    DpiList<ReadSpecifier> readCollection = new DpiList<ReadSpecifier>(new ReadSpecifier(itemName));

                    DeviceReadCallback readCallback = delegate(DpiList<ReadResult> readResponse)
                    {
                        // The result is matched by the same item name used in the request.
                        ReadResult readResult = readResponse.Find(R => R.Name.Equals(itemName));
                        // On good status the value becomes a string, with a null value mapped to
                        // an empty string. On bad status the callback returns without adding a
                        // variable, so the item is dropped from the result.
                        if (readResult.IsStatusGood())
                            value = readResult.GetValue() != null ? readResult.GetValue().ToString() : String.Empty;
                        else
                        {
                            if (_ExportItemMap.Values.Count == exportItemCount)
                            {
                                ((AsyncOperation<object>)_AsyncResult).Complete(loadData);
                            }
                            return;
                        }

                        #region Create Dtm Variable        

                        //According to DT_BOOL spec convert the value
                        if (varDefinition.DataType.ToLower() == "bool" && !String.IsNullOrEmpty(value.ToString()))
                        {
                            // For a definition whose DataType is "bool" (compared
                            // case-insensitively), a value whose lower-case text is "true" becomes
                            // "1" and any other non-empty text becomes "0". For example, "True"
                            // gives "1" and "no" gives "0".
                            value = value.ToString().ToLower() == "true" ? "1" : "0";
                        }

                        #region create dtm variables
                        DtmVariable dtmVariable = null;

                        // value always holds a string here, so the empty checks below only catch
                        // an empty or null read. In those cases dtmVariable stays null and the
                        // item is not added.
                        switch (dataType)
                        {
                            case FdtDataType.D_BOOLEAN:
                            case FdtDataType.D_DOUBLE:
                            case FdtDataType.D_FLOAT:
                            case FdtDataType.D_INTEGER:
                            case FdtDataType.D_UNSIGNED:
                            case FdtDataType.Index:
                                {
                                    // Numeric types pass the definition's lower and upper limits
                                    // along with the string value.
                                    dtmVariable = DtmVariable.CreateNumberVariable(itemName, dataType, value, varDefinition.LowerLimit, varDefinition.UpperLimit);
                                }
                                break;
                            case FdtDataType.Enumerator:
                            case FdtDataType.BitEnumerator:
                                {
                                    if (value == null || String.IsNullOrEmpty(value as String))
                                    {
                                        dtmVariable = null;
                                        break;
                                    }
                                    // Enumerator items are rebuilt from the configuration's
                                    // enumeration definition and passed with the raw value text.
                                    Dictionary<UInt32, String> enumeratorItems = GetEnumeratorItems(itemName, value);
                                    dtmVariable = DtmVariable.CreateEnumeratorVariable(itemName, dataType, value.ToString(), enumeratorItems);
                                }
                                break;
                            case FdtDataType.D_VISIBLESTRING:
                            case FdtDataType.D_OCTETSTRING:
                            case FdtDataType.Password:
                            case FdtDataType.Filename:
                                {
                                    if (value == null || String.IsNullOrEmpty(value as String))
                                    {
                                        dtmVariable = null;
                                        break;
                                    }
                                    dtmVariable = DtmVariable.CreateStringVariable(itemName, dataType, value.ToString());
                                }
                                break;
                            case FdtDataType.DateDiagnostic:
                                {
                                    if (value == null || String.IsNullOrEmpty(value as String))
                                    {
                                        dtmVariable = null;
                                        break;
                                    }

                                    DateTime dateDiagnostic;
                                    // A parsable value is reduced to its short date text in the
                                    // current culture. Otherwise the current UTC date is used and
                                    // the failure is logged, so the item is still added.
                                    if (DateTime.TryParse(value.ToString(), out dateDiagnostic))
                                    {
                                        dtmVariable = DtmVariable.CreateStringVariable(itemName, dataType, dateDiagnostic.ToShortDateString());
                                    }
                                    else
                                    {
                                        _Logger.Error("JobGetParameters::GetDtmVariables:Failed to convert DateTime value");
                                        dtmVariable = DtmVariable.CreateStringVariable(itemName, dataType, DateTime.UtcNow.ToShortDateString());
                                    }
                                }
                                break;
                            case FdtDataType.D_TIME:
                            case FdtDataType.D_TIME_AND_DATE:
                            case FdtDataType.TimePical:
                                {
                                    DateTime time;
                                    // Time types keep the full parsed DateTime. Unparsable text,
                                    // including the empty text produced for a null read, is
                                    // replaced by the current UTC time and logged.
                                    if (DateTime.TryParse(value.ToString(), out time))
                                    {
                                        dtmVariable = DtmVariable.CreateDateTimeVariable(itemName, dataType, time);
                                    }
                                    else
                                    {
                                        _Logger.Error("JobGetParameters::GetDtmVariables:Failed to convert DateTime value");
                                        dtmVariable = DtmVariable.CreateDateTimeVariable(itemName, dataType, DateTime.UtcNow);
                                    }
                                }
                                break;
                            case FdtDataType.D_OCTETSTRING_FIXED:
                            case FdtDataType.Bitstring:
                                {
                                    // Binary types are created directly from the value text, with
                                    // no empty check.
                                    dtmVariable = DtmVariable.CreateBinaryVariable(itemName, dataType, value.ToString());
                                }
                                break;
                            case FdtDataType.Structure:
                                {
                                    List<StructElement> structItems = GetStructuredItems(itemName, value);
                                    dtmVariable = DtmVariable.CreateStructuredVariable(itemName, dataType, value.ToString(), structItems);
                                }
                                break;
                            // Unicode strings produce no variable and are left out of the result.
                            case FdtDataType.D_UNICODESTRING:
                                break;
                            default:
                                // Any type not listed above is treated as a number, with the
                                // definition's limits.
                                dtmVariable = DtmVariable.CreateNumberVariable(itemName, dataType, value, varDefinition.LowerLimit, varDefinition.UpperLimit);
                                break;
                        }
                        #endregion

                        // Each added variable carries exactly one semantic entry, pairing the
                        // job's application domain with the item name as its SemanticId.
                        if (dtmVariable != null)
                        {
                            // create application semantic informations
                            SemanticInformation appSem = new SemanticInformation()
                            {
                                ApplicationDomain = _ApplicationDomain,
                                SemanticId = itemName
                            };

                            dtmVariable.SemanticInformation = new List<SemanticInformation>();
                            dtmVariable.SemanticInformation.Add(appSem);
                            
                            loadData.DtmVariable.Add(dtmVariable);
                        }
                        #endregion Create Dtm Variable
                    };
                    // Offline mode reads the stored data set rather than the connected device.
                    IAsyncResult asyncResult = _OfflineDevice.Read(new OperationContext() { OperationMode = OperationMode.OffLine }, readCollection, readCallback, null, null);
                    // Blocking here keeps the reads strictly sequential within Execute.
                    asyncResult.AsyncWaitHandle.WaitOne();
                    #endregion
                }
            }

            // The counter always reaches the value count, so this completes the result with every
            // variable added during the loop.
            if (_ExportItemMap.Values.Count == exportItemCount)
            {
                ((AsyncOperation<object>)_AsyncResult).Complete(loadData);
            }
            #endregion
        }

        private List<StructElement> GetStructuredItems(string itemName, object value)
        {
            return new List<StructElement>();
        }

        /// <summary>
        /// Get the enumeration items from the given structure
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private Dictionary<uint, String> GetEnumeratorItems(String name, object value)
        {
            #region Initialize Data
            // Builds a map from each enumeration entry's numeric value to its name. Every
            // validation failure logs and returns the empty map, which the caller still passes to
            // CreateEnumeratorVariable.
            Dictionary<uint, String> enumeratorItems = new Dictionary<uint, String>();
            if (String.IsNullOrEmpty(name))
            {
                _Logger.Error("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, argument name is empty");
                return enumeratorItems;
            }

            if (_OfflineDevice == null || _OfflineDevice.FDADeviceConfiguration == null)
            {
                _Logger.Error("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, FDA Configuration is null");
                return enumeratorItems;
            }

            // The definition must be an EnumVariableDefinition with a non-null Enum reference. A
            // definition of any other type yields null from the cast and an empty map.
            EnumVariableDefinition varDefinition = _OfflineDevice.FDADeviceConfiguration.GetVariableDefinition(name) as EnumVariableDefinition;
            if (varDefinition == null || varDefinition.Enum == null)
            {
                _Logger.Error(String.Format("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get variable definition (or) Enumeration for the variable {0}", name));
                return enumeratorItems;
            }

            EnumerationDefinition enumeration = _OfflineDevice.FDADeviceConfiguration.GetEnumeration(varDefinition.Enum);
            if (enumeration == null)
            {
                _Logger.Error(String.Format("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get Enumeration Definition for the variable {0}", name));
                return enumeratorItems;
            }
            #endregion

            // Each child is cast to EnumItemDefinition and its Value is converted with
            // Convert.ToUInt32. For example, children with Values 0 and 1 give keys 0 and 1,
            // mapped to their Names. A child of another type, a value outside the UInt32 range, or
            // a duplicate value rejected by Dictionary.Add throws instead of being skipped.
            foreach (var childConfigElem in enumeration.Children)
            {
                EnumItemDefinition childItemDef = (EnumItemDefinition)childConfigElem;
                enumeratorItems.Add(Convert.ToUInt32(childItemDef.Value), childItemDef.Name);
            }
            return enumeratorItems;
        }
        #endregion
    }
}
