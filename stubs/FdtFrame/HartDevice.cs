// Stand-in for the SD-1 gas detector itself: keeps its variables' values, starting from an editable state
// file (one "id data-type value" line per variable), and answers HART command 128 (read variable: the id
// as two bytes) and 129 (write variable: the id, then the value) from that state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using uDPI.DataTypes.Communication.HART;
using HartStatus = uDTM.Common.DataContracts.HartStatus;
using HartTransactionRequest = uDTM.Common.DataContracts.HartTransactionRequest;
using HartTransactionResponse = uDTM.Common.DataContracts.HartTransactionResponse;
using uDPI.DataTypes.DataValues;
using uDPI.Util;
using uDTM.Common.DataContracts;

namespace FdtFrame
{
    /// <summary>
    /// Holds each variable from the state file by id, with its data type, and answers HART requests
    /// from that state. The first two data bytes give the id, high byte first, and a write decodes
    /// the remaining bytes into the new value. Both reads and writes reply with the encoded current
    /// value, and an unknown id or command gets status 2.
    /// </summary>
    public class HartDevice
    {
        /// <summary>HART command status "invalid selection": the device has no such variable.</summary>
        public const byte InvalidSelection = 2;

        private readonly Dictionary<int, KeyValuePair<DpiDataType, object>> _Variables = new Dictionary<int, KeyValuePair<DpiDataType, object>>();

        public HartDevice(string stateFile)
        {
            foreach (var line in File.ReadAllLines(stateFile).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var parts = line.Split(new[] { ' ' }, 3);
                var dataType = DPIUtility.GetDataType(parts[1]);
                _Variables[int.Parse(parts[0], CultureInfo.InvariantCulture)] =
                    new KeyValuePair<DpiDataType, object>(dataType, DataValue.GetDataValue(dataType, parts.Length > 2 ? parts[2] : string.Empty).Value);
            }
        }

        public object this[int id]
        {
            get { lock (_Variables) return _Variables[id].Value; }
            set { lock (_Variables) _Variables[id] = new KeyValuePair<DpiDataType, object>(_Variables[id].Key, DataValue.GetDataValue(_Variables[id].Key, value).Value); }
        }

        public HartTransactionResponse Answer(HartTransactionRequest request)
        {
            var response = new HartTransactionResponse { Id = request.Id, CommandNumber = request.CommandNumber, Status = new HartStatus() };
            var data = request.CommunicationData ?? new byte[0];
            int id = data.Length >= 2 ? (data[0] << 8) | data[1] : -1;
            lock (_Variables)
            {
                if (!_Variables.TryGetValue(id, out var variable)
                    || (request.CommandNumber != HartCommands.ReadVariable && request.CommandNumber != HartCommands.WriteVariable))
                {
                    response.Status.CommandStatus = InvalidSelection;
                    return response;
                }
                if (request.CommandNumber == HartCommands.WriteVariable)
                {
                    var value = HartValueCodec.Decode(variable.Key, data.Skip(2).ToArray());
                    _Variables[id] = variable = new KeyValuePair<DpiDataType, object>(variable.Key, value);
                }
                response.CommunicationData = HartValueCodec.Encode(variable.Key, variable.Value);
            }
            return response;
        }
    }
}
