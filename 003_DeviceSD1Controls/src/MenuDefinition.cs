/*
 * Menu item definition subtype that adds nothing to its base class.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class MenuDefinition : MenuItemDefinition
    {
        public MenuDefinition()
            : base()
        {

        }
    }
}
