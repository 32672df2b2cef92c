/*
 * Control definition whose constructor presets TypeOf to "Date"; it adds no other members.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class DateDefinition : uDPI.Common.ControlDefinition
    {
        #region Constructors

        public DateDefinition()
        { 
            TypeOf = "Date";
        }

        #endregion Constructors
    }
}
