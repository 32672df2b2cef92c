/*
 * Layout definition whose constructor only presets the inherited TypeOf, to "DPIBorder"; the class
 * declares no other members.
 */
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// GroupLayout Class
    /// </summary>
    [System.Serializable]
    public class GroupLayoutDefinition : uDPI.Common.LayoutDefinition
    {
        public GroupLayoutDefinition()
        {
            TypeOf = "DPIBorder";
        }
    }
}
