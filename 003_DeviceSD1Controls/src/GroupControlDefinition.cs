using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    /// <summary>
    ///GroupControlDefinition Class
    /// </summary>
    [Serializable]
    public class GroupControlDefinition : uDPI.Common.LayoutDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupControlDefinition"/> class.
        /// </summary>
        public GroupControlDefinition()
        {
            UnitLabel = string.Empty;
        }


        #region Determiners

        /// <summary>
        /// unit label for the group control.
        /// </summary>
        [ConfigXMLField("unitLabel")]
        public string UnitLabel { get; set; }

        #endregion Determiners
    }
}
