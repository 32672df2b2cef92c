/*
 * Shows exactly one of five model images after a device read, chosen by the text of the
 * "Model_data" result. The base read handling runs first, and the handler then stops without
 * changing any image if the event or its response is null, if any result in the response has a bad
 * status, or if "Model_data" is absent or has no value. Only when all five image controls resolve
 * does it switch on the model string. A model string that matches no case leaves every image's
 * visibility as it was.
 */
using System;
using DeviceSD1.Controls;

using uDPI;
using uDPI.UI;
using uDPI.UI.Mediators;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Log;
using uDPI.Common;
using uDPI.HART;


namespace DeviceSD1.BL
{
    internal class SDHARTDeviceImageMediator : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        public SDHARTDeviceImageMediator(string name, IWidgetController configuration, ILogger logger) : base(name, configuration, logger)
        { }
        #region Overrides

        /// <summary>
        /// Runs after each read completes and uses the read results to pick which image control to
        /// show.
        /// </summary>
        public override void OnPostReadAction(object source, ReadResultItemsEventArgs eventArgs)
        {
            // The base handler runs before any check, so it runs even when this handler returns
            // early.
            base.OnPostReadAction(source, eventArgs);

            if (eventArgs == null || eventArgs.Response == null) {
                _Log.Error("SDHARTDeviceImageMediator :: OnPostReadAction : eventArgs or eventArgs.Response is Null.", LogType.ERROR_LOG);
                return;
            }

            // One bad-status item anywhere in the response cancels the whole update, even if
            // "Model_data" itself read correctly.
            ReadResult result = eventArgs.Response.Find(readResult => readResult.IsStatusBad());
            if (result != null){
                _Log.Error("SDHARTDeviceImageMediator :: OnPostReadAction : Response status is bad.", LogType.ERROR_LOG);
                return;
            }

            // Matched by exact, case-sensitive name; if several results share that name, the first
            // one found is used.
            ReadResult modelResult = eventArgs.Response.Find(readResult => readResult.Name.Equals("Model_data"));
            if (modelResult == null || modelResult.GetValue() == null){
                _Log.Error("SDHARTDeviceImageMediator :: OnPostReadAction : Model_data or Model_data value is null.", LogType.ERROR_LOG);
                return;
            }

            string modelName = modelResult.GetValue().ToString();
            if (modelName == null){
                _Log.Error(string.Format("SDHARTDeviceImageMediator :: OnPostReadAction : Failed to convert  Model_data value {0} ", modelName), LogType.ERROR_LOG);
                return;
            }

            // Each lookup may return null when the widget has no control with that name.
            IControl sdGP = _WidgetController.GetControl("SDGP"); 
            IControl sdEC = _WidgetController.GetControl("SDEC");
            IControl sdGH = _WidgetController.GetControl("SDGH"); 
            IControl sdOX = _WidgetController.GetControl("SDOX");
            IControl sdRI = _WidgetController.GetControl("SDRI");

             // All five controls are required; if any one is missing, no visibility changes at
             // all, so the images are never left half updated.
             if (sdGP != null && sdEC != null && sdGH != null && sdOX != null && sdRI != null)
            {
                // Exact string match: for example "SD-1 (EC)" makes sdEC visible and hides the
                // other four, while "SD-1 (ec)" or "SD-1(EC)" matches nothing and changes nothing.
                switch (modelName)
                {
                    case "SD-1 (GP)":
                        {
                            sdGP.Visible = true;
                            sdEC.Visible = false;
                            sdGH.Visible = false;
                            sdOX.Visible = false;
                            sdRI.Visible = false;
                        }
                        break;

                    case "SD-1 (EC)":
                        {
                            sdGP.Visible = false;
                            sdEC.Visible = true;
                            sdGH.Visible = false;
                            sdOX.Visible = false;
                            sdRI.Visible = false;
                        }
                        break;

                    case "SD-1 (GH)":
                        {
                            sdGP.Visible = false;
                            sdEC.Visible = false;
                            sdGH.Visible = true;
                            sdOX.Visible = false;
                            sdRI.Visible = false;
                        }
                        break;

                    case "SD-1 (OX)":
                        {
                            sdGP.Visible = false;
                            sdEC.Visible = false;
                            sdGH.Visible = false;
                            sdOX.Visible = true;
                            sdRI.Visible = false;
                        }
                        break;

                    case "SD-1 (RI)":
                        {
                            sdGP.Visible = false;
                            sdEC.Visible = false;
                            sdGH.Visible = false;
                            sdOX.Visible = false;
                            sdRI.Visible = true;
                        }
                        break;

                }

            }

        }
        #endregion(Overrides)

        #region IWidgetMediator

        /// <summary>
        /// Explicit interface member that returns the base class Name.
        /// </summary>
        string IWidgetMediator.Name
        {
            get { return Name; }               
        }

        /// <summary>
        /// Explicit IDisposable member that forwards to the base class Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
        #endregion(IWidgetMediator)

}
