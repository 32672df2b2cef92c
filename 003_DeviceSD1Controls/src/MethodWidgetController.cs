/*
 * Widget controller whose name lookup returns the last control in that name's list, or null when
 * there is none, and whose request cancellation consists only of unsubscribing.
 */
namespace DeviceSD1.Controls
{
    using uDPI.UI;
    using uDPI.Common.Method;
    using uDPI.Device;
    using uDPI.Log;
    using System.Linq;

    public class MethodWidgetController : WidgetController
    {

        #region DPIWidgetController Members

        public MethodWidgetController(IClientDevice device, ILogger logger)
            : base(device, logger)
        {
        }

        public override IControl GetControl(string name)
        {
            if (this._ControlDictionary != null && this._ControlDictionary.ContainsKey(name) && this._ControlDictionary[name].Count > 0)
            {
                return this._ControlDictionary[name].Last();
            }
            return null;
        }


        public override void CancelRequests()
        {
            UnSubscribe();
        }
        #endregion
    }
}
