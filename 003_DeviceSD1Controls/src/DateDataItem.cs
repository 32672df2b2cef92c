using System;
using uDPI.Common;
using uDPI.Util;
using uDPI.Log;
using uDPI.Device;
using uDPI.Localization;


namespace DeviceSD1.Controls
{
    /// <summary>
    /// DateDataItem is specialized DataItem which is designedfor date item on both normal and advanced mode It handle all
    /// request like Set Get with control convention
    /// </summary>
    public class DateDataItem : DataItem
    {
        private DateTime _CurrentDate;
        private string _Format= string.Empty;
        /// <summary>
        /// Constructor of DateDataItem. It takes VariableDefinition which give all details of DataItem,
        /// StringProvider for local language support, logger for loging and OperationMode which decide the mode
        /// of DateDataItem
        /// </summary>
        /// <param name="dataItemDefinition">VariableDefinition</param>
        /// <param name="device">IClientDevice</param>
        /// <param name="stringProvider">StringProvider</param>
        /// <param name="logger">ILogger</param>
        /// <param name="mode">OperationMode</param>
        public DateDataItem(uDPI.Common.VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider,ILogger logger, OperationMode mode) : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _Log = logger;
            if(dataItemDefinition==null)
            {
               return; 
            }
            _Format = dataItemDefinition.DisplayFormat;
        }

        /// <summary>
        /// This method sets the current Date value of the DataItem.
        /// </summary>
        /// <param name="date">DateTime</param>
        public void SetCurrentDataItem(DateTime date)
        {
            _CurrentDate = date ;
        }

        /// <summary>
        /// This method builds the formatted text of the date value.
        /// </summary>
        public override void GetFormatedText()
        {
            if(this.Value==null)
            {
                _Log.Debug("DateDataItem :: GetFormatedText : Value is Null.", LogType.FileAndConsole);
                return;
            }
            if(this.Value is DateTime)
            {
                DateTime resultDateTime ;
                if(DateTime.TryParse(this.Value.ToString(), out resultDateTime))
                {
                    _Text = resultDateTime.Date.ToString();
                }
            }
            else
            {
            double resultValue;
            if (double.TryParse(this.Value.ToString(), out resultValue))
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(resultValue);

                int resultInt32;
                int.TryParse(this.Value.ToString(), out resultInt32);
                if (resultInt32 == 0)
                {
                    _Text = "None";
                    return;
                }
                DateTime baseDate = new DateTime(1996, 1, 1);
                DateTime dt = new DateTime(timeSpan.Ticks);
                dt = baseDate + timeSpan;
                if (string.IsNullOrEmpty(_Format) == true)
                {
                    return;
                }
                _Text = string.Format(_Format, dt);
            }
            }
            
        }

        /// <summary>
        /// This method returns the current Date value of the DataItem.
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime GetCurrentDataItem()
        {
            return _CurrentDate;
        }

        /// <summary>
        /// This method parses the value as a date and sets it as the UserValue.
        /// </summary>
        /// <param name="value">DateTime</param>
        public override void SetUserValue(object value)
        {
            if(value==null)
            {
                 _Log.Info("DateDataItem :: SetUserValue : value is Null.", LogType.FileAndConsole);
                return;
            }
            if(DateTime.TryParse(value.ToString(), out _CurrentDate))
            {
             
                    base.SetUserValue(_CurrentDate);
                    this.OnPropertyChanged("Value");
            }
        }


    }

}
