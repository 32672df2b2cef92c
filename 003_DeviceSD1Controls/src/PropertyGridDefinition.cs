/*
 * Layout definition adding nothing to LayoutDefinition beyond an empty constructor.
 */
using System;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class PropertyGridDefinition : uDPI.Common.LayoutDefinition
    {
        #region Constructors
        public PropertyGridDefinition() { }
        #endregion Constructors
    }
}
