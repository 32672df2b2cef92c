/*
 * Configuration element for a row that holds column children, an enableIf string that starts
 * empty, and a height that the constructor sets to 500.
 */
using System;
using System.Collections.Generic;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class RowDefinition : ConfigurationElement
    {
        private String _enableIf = String.Empty;
        public List<ColumnDefinition> Columns {
            get{
                List<ColumnDefinition> oList = new List<ColumnDefinition>();
                foreach (IConfigurationElement oElement in Children)
                {
                    // Every child must be a ColumnDefinition, because this direct cast throws
                    // InvalidCastException for any other type. Each read builds a fresh list, so
                    // adding to the returned list does not change Children.
                    ColumnDefinition oColumn = (ColumnDefinition)oElement;
                    oList.Add(oColumn);
                }
                return oList;
            }
        }

        [ConfigXMLField("enableIf")]
        public String EnableIf
        {
            get { return _enableIf; }
            set { _enableIf = value; }
        }
        /// <summary>
        /// The constructor overwrites this initial -1, so a new row reports a height of 500.
        /// </summary>
        protected int _Height = -1;
        [ConfigXMLField("height")]
        public int Height
        {
            get {
                return _Height;
            }
            set {
                _Height = value;
            }
        }
        public RowDefinition()
            : base()
        {
            _Height = 500;
        }
    }
}
