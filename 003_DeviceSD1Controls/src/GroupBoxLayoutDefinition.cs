/*
 * Container definition whose constructor presets the base size and position fields to 1000 wide,
 * 200 high, at left 0 and top 0.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class GroupBoxLayoutDefinition : ContainerDefinition
    {
        #region Constructors
        public GroupBoxLayoutDefinition()
        {
            _Height = 200;
            _Width = 1000;
            _left = 0;
            _top = 0;
        }
        #endregion Constructors
    }
}
