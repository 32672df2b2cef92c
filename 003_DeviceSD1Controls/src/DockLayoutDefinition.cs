/*
 * Dock layout definition adding one flag, IsLastChildFill, mapped to the "isLastChildFill"
 * configuration field.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class DockLayoutDefinition : uDPI.Common.LayoutDefinition
    {
        #region Determiners

        /// <summary>
        /// isLastChildFill value
        /// </summary>
        [ConfigXMLField("isLastChildFill")]
        public bool IsLastChildFill { get; set; }
        
        #endregion Determiners

        #region Contructors
        public DockLayoutDefinition()
        {
            // Starts true, so the last child fills unless a setter sets it false.
            this.IsLastChildFill = true;
        }
        #endregion Constructors
    }
}
