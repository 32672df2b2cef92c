/*
 * Line definition that shows the unit and replaces the base TypeOf "LineControl" with "LineLabel"
 * after the base constructor has run.
 */
using System;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Line label definition
    /// </summary>
    [Serializable]
    public class LineLabelDefinition : LineControlDefinition
    {
        #region Constructors
        public LineLabelDefinition()
        {
            ShowUnit = true;
            TypeOf = "LineLabel";
        }
        #endregion Constructors

    }
}
