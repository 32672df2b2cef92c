/*
 * Layout definition adding a ColumnCount setting mapped to the "columnCount" configuration field.
 * No constructor presets it, so the count is zero until it is assigned, and no range check limits
 * it.
 */
using System;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class GridDefinition : uDPI.Common.LayoutDefinition
    {
        #region Determiners

        /// <summary>
        /// Gets or sets number of columns
        /// </summary>
        [ConfigXMLField("columnCount")]
        public int ColumnCount { get; set; }

        #endregion Determiners

        #region Constructors
        public GridDefinition() { }
        #endregion Constructors
    }
}
