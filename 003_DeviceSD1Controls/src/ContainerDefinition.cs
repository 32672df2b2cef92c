using System;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ContainerDefinition : ControlDefinition
    {
        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerDefinition"/> class.
        /// </summary>
        public ContainerDefinition()
        {

        }
        #endregion
    }
}
