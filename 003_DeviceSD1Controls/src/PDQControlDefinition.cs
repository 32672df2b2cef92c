/*
 * PDQControlDefinition adds nothing to the inherited ControlDefinition members.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class PDQControlDefinition : uDPI.Common.ControlDefinition
    {



        public PDQControlDefinition()
        {
        }



    }
}
