/*
 * Line definition for dates. The base constructor runs first, then this one hides the unit and
 * replaces TypeOf with "LineDate".
 */
using System;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Date control in line
    /// </summary>
    [Serializable]
    public class LineDateDefinition : LineControlDefinition
    {
        #region Constructors
        public LineDateDefinition()
        {
            ShowUnit = false;
            TypeOf = "LineDate";
        }
        #endregion Constructors

    }
}
