/*
 * Line definition adding nothing; it keeps the inherited TypeOf "LineControl".
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class LineListBoxDefinition : LineControlDefinition
    {
        public LineListBoxDefinition()
        {
        }

    }
}
