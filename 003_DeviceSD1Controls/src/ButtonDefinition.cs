/*
 * Button control definition whose settings are each tagged with a ConfigXMLField name, such as
 * "action" or "minwidth". The constructor presets ActionType to "Event" and HorizontalAlignment to
 * "Stretch". Action falls back to the control's Name until an action is assigned. MinWidth and
 * MinHeight start at zero, and Style starts null.
 */
using System;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Button Control Definition
    /// </summary>
    [Serializable]
    public class ButtonDefinition : uDPI.Common.ControlDefinition
    {
        private string _ActionType;
        private string _Action;
        private string _HorizontalAlignment;
        private int _minwidth;
        private int _minheight;

        #region Constructors

        /// <summary>
        /// Loads Button Definition Data
        /// </summary>
        public ButtonDefinition()
        {
            // These defaults hold until the matching setters assign other values; the other fields
            // keep their language defaults.
            _ActionType = "Event";
            _HorizontalAlignment = "Stretch";
        }

        #endregion Constructors

        #region GetterMethods

        /// <summary>
        /// Gets Action
        /// </summary>
        [ConfigXMLField("action")]
        public string Action
        {
            get
            {
                // Only null counts as unset. An unset action reads as the control Name, so a
                // button named "Save" reports "Save". An empty string is returned as is.
                if (_Action == null)
                {
                    return Name;
                }

                return _Action;
            }

            set
            {
                _Action = value;
            }
        }

        [ConfigXMLField("actionType")]
        public string ActionType
        {
            get
            {
                return _ActionType;
            }

            set
            {
                _ActionType = value;
            }
        }

        [ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment
        {
            get
            {
                return _HorizontalAlignment;
            }

            set
            {
                _HorizontalAlignment = value;
            }
        }

        /// <summary>
        /// No range check is made: negative or zero sizes are stored and returned unchanged.
        /// </summary>
        [ConfigXMLField("minwidth")]
        public int MinWidth
        {
            get
            {
                return _minwidth;
            }

            set
            {
                _minwidth = value;
            }
        }

        [ConfigXMLField("minheight")]
        public int MinHeight
        {
            get
            {
                return _minheight;
            }

            set
            {
                _minheight = value;
            }
        }

        [ConfigXMLField("style")]
        public string Style { get; set; }

        #endregion GetterMethods
    }
}
