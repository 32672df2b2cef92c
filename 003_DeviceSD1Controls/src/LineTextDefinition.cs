/*
 * Line definition that turns ShowUnit on and keeps the TypeOf "LineControl" set by its base
 * constructor.
 */
using System;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Line text definition
    /// </summary>
    [Serializable]
    public class LineTextDefinition : LineControlDefinition
    {
        #region Constructors
        public LineTextDefinition()
        {
            ShowUnit = true;
        }
        #endregion Constructors

    }
}
