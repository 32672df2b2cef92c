using System;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// SpaceControlDefinition class
    /// </summary>
    [Serializable]
    public class SpaceControlDefinition : uDPI.Common.ControlDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpaceControlDefinition"/> class.
        /// </summary>
        public SpaceControlDefinition()
        {

        }
    }
}
