/*
 * Control definition whose constructor overwrites the inherited size and position fields, giving
 * width 800, height 200 and left and top at 0.
 */
using System;
using uDPI.Common;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class GridControlDefinition : ControlDefinition
    {
        public GridControlDefinition()
            : base()
        {
            _Height = 200;
            _Width = 800;
            _left = 0;
            _top = 0;
        }
    }
}
