/*
 * Runs one wizard step that reads mainte_data and alarm_test_data from the device, writes a set of
 * byte values chosen from them, and then reads zero_span_data back. Control passes through nested
 * asynchronous callbacks: read, then write, then read-back. At each stage a null response, a bad
 * status or a missing item sends the wizard to MethodCancelledPage or ErrorPage. Only a full pass
 * adds MethodCompletePage. The LoadNextCallback given to OnNext is handed on or called at the end
 * of each of these branches.
 */
using System;
using System.Windows;

using uDPI.Log;
using uDPI.UI;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using DeviceSD1.Controls;



namespace DeviceSD1.BL
{
    /// <summary>
    /// Wizard page whose OnNext runs the read, write and read-back sequence and picks the next page
    /// from its outcome.
    /// </summary>
    internal class ExcecuteMethod : MethodPage
    {
        /// <summary>
        /// Constructor for the page.
        /// </summary>
        /// <param name="logger"></param>
        public ExcecuteMethod(ILogger logger) : base(logger)
        { }
        /// <summary>
        /// Occurs when next button clicked on the wizard.
        /// </summary>
	    public override void OnNext(LoadNextCallback callback)
        {
            // The UI is locked before the first device call because OnNext returns at once and the
            // result only arrives later through the callbacks.
            Wizard.IsWidgetEnabled = false;
            Wizard.SetActionButtonState(MethodPageButtonState.Next);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);

			// Both values are requested in one read so that the write set below can be chosen from
			// their combination.
			DpiList<ReadSpecifier> itemCollection = new DpiList<ReadSpecifier>();
			itemCollection.Add(new ReadSpecifier("mainte_data"));
			itemCollection.Add(new ReadSpecifier("alarm_test_data"));
			ReadZeroSpanValue(itemCollection, delegate(DpiList<ReadResult> response)
			{
				// ReadZeroSpanValue is asynchronous, so the callback has to be invoked on every return path.

				if (response == null)
				{
					_Log.Error("ExcecuteMethod :: OnNext : readResponse is Null.", LogType.EXCEPTION);
					Wizard.AddMethodPage("MethodCancelledPage");
					callback();
					return;
				}

				// One bad-status entry fails the whole read; the full response is passed on so the
				// wizard can choose between the abort page and the error page.
				if (response.Find(R => R.IsStatusBad()) != null)
				{
					_Log.Error("ExcecuteMethod :: OnNext : Read Response status code is null Or Responce is bad", LogType.EXCEPTION);
					Wizard.LoadAbortOrErrorPageAfterReadFail(response, string.Empty, "MethodCancelledPage", "ErrorPage", callback);
					return;
				}
				// Assigned only by the TryParse below, after both items have been checked for
				// presence.
				byte mainteDataValue;
				ReadResult mainteData = response.Find(R => R.Name.Equals("mainte_data"));
				ReadResult alarmTestData = response.Find(R => R.Name.Equals("alarm_test_data"));
				// A missing entry or a null value is handled like a bad status, with a resource
				// string naming the item that failed.
				if (mainteData == null || mainteData.GetValue() == null)
				{
					if (Controller != null && Controller.ResourceProvider != null)
					{
						string errorMessage = Controller.ResourceProvider.GetString("Maitenance_respose_string");
						//Null value in response is considered as Bad
						_Log.Error("ExcecuteMethod :: OnNext : Read Response status code is null Or Responce is bad", LogType.EXCEPTION);
						Wizard.LoadAbortOrErrorPageAfterReadFail(response, errorMessage, "MethodCancelledPage",
							"ErrorPage", callback);
						return;
					}
				}
				if (alarmTestData == null || alarmTestData.GetValue() == null)
				{
					if (Controller != null && Controller.ResourceProvider != null)
					{
						string errorMessage = Controller.ResourceProvider.GetString("Alarm_respose_string");
						//Null value in response is considered as Bad
						_Log.Error("ExcecuteMethod :: OnNext : Read Response status code is null Or Responce is bad", LogType.EXCEPTION);
						Wizard.LoadAbortOrErrorPageAfterReadFail(response, errorMessage,"MethodCancelledPage","ErrorPage",callback);
						return;
					}
				}
				// The value is parsed from its string form, so only text for 0 to 255 succeeds;
				// for example "1" parses, while "256" or "-1" fails and cancels the method.
				if (!byte.TryParse(mainteData.GetValue().ToString(), out mainteDataValue))
				{
					_Log.Error("ExcecuteMethod :: OnNext :Failed to TryParse the object mainte_data", LogType.EXCEPTION);
					Wizard.AddMethodPage("MethodCancelledPage");
					callback();
					return;
				}
				byte alarmTestDataValue;
				if (!byte.TryParse(alarmTestData.GetValue().ToString(), out alarmTestDataValue))
				{
					_Log.Error("ExcecuteMethod :: OnNext :Failed to TryParse the object mainte_data", LogType.EXCEPTION);
					Wizard.AddMethodPage("MethodCancelledPage");
					callback();
					return;
				}
				// Worked cases: mainte 0 with alarm 1 writes alarm_test_data=0, mainte_data=1,
				// zero_span_data=1; mainte 0 with alarm 0 writes mainte_data=1, zero_span_data=1;
				// mainte 1 writes only zero_span_data=1, whatever the alarm value.
				DpiList<WriteSpecifier> itemValues = new DpiList<WriteSpecifier>();
				if (mainteDataValue != 1 && alarmTestDataValue == 1)
				{
					itemValues.Add(new WriteSpecifier("alarm_test_data", new ByteValue(0)));
					itemValues.Add(new WriteSpecifier("mainte_data", new ByteValue(1)));
				}

				// This condition and the one above differ only on alarmTestDataValue, so at most
				// one of the two blocks adds entries.
				if (mainteDataValue != 1 && alarmTestDataValue != 1)
					itemValues.Add(new WriteSpecifier("mainte_data", new ByteValue(1)));

				if (Controller == null)
				{
					_Log.Error("ExcecuteMethod :: OnNext : Controller is Null", LogType.EXCEPTION);
					return;
				}

				// zero_span_data=1 is appended after any conditional entries, so it is part of
				// every write this method sends.
				itemValues.Add(new WriteSpecifier("zero_span_data", new ByteValue(1)));
				// The write callback checks each item that was sent; mainteDataValue and
				// alarmTestDataValue, captured from the read, decide which names must appear in
				// the write response.
				Controller.WriteAsync(new OperationContext { OperationMode = OperationMode.Normal }, itemValues, delegate(DpiList<WriteResult> writeResponse)
				{
					if (writeResponse == null)
					{
						_Log.Error("ExcecuteMethod :: OnNext : Write response is Null.", LogType.EXCEPTION);
						Wizard.AddMethodPage("MethodCancelledPage");
						callback();
						return;
					}

					// As with the read, one bad entry fails the whole write, and the response goes
					// to the write-failure handler.
					if (writeResponse.Find(R => R.IsStatusBad()) != null)
					{
						_Log.Error("ExcecuteMethod :: OnNext : Write response status code is null Or Response is bad", LogType.EXCEPTION);
						Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty,"MethodCancelledPage", "ErrorPage", callback);
						return;
					}

					// If the alarm test was on, alarm_test_data was written as 0 together with mainte_data; both writes must be confirmed.
					if (mainteDataValue != 1 && alarmTestDataValue == 1)
					{
						if (writeResponse.Find(R => R.Name.Equals("alarm_test_data")) == null)
						{
							if (Controller != null && Controller.ResourceProvider != null)
							{
								string errorMessage = Controller.ResourceProvider.GetString("Alarm_respose_string");
								_Log.Error("ExcecuteMethod :: OnNext : Write response status code is null Or Response is bad", LogType.EXCEPTION);
                                Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, errorMessage, "MethodCancelledPage", "ErrorPage", callback);
								return;
							}
						}

						if (writeResponse.Find(R => R.Name.Equals("mainte_data")) == null)
						{
							if (Controller != null && Controller.ResourceProvider != null)
							{
								string errorMessage = Controller.ResourceProvider.GetString("Maitenance_respose_string");
								_Log.Error("ExcecuteMethod :: OnNext : Write response status code is null Or Response is bad", LogType.EXCEPTION);
                                Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, errorMessage, "MethodCancelledPage", "ErrorPage", callback);
								return;
							}
						}
					}

					// The same presence check for the case where mainte_data was the only
					// conditional entry.
					if (mainteDataValue != 1 && alarmTestDataValue != 1)
					{
						if (writeResponse.Find(R => R.Name.Equals("mainte_data")) == null)
						{
							if (Controller != null && Controller.ResourceProvider != null)
							{
								string errorMessage = Controller.ResourceProvider.GetString("Maitenance_respose_string");
								_Log.Error("ExcecuteMethod :: OnNext : Write response status code is null Or Response is bad", LogType.EXCEPTION);
                                Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, errorMessage, "MethodCancelledPage", "ErrorPage", callback);
								return;
							}
						}
					}

					// The read-back below runs only when a result for zero_span_data is present in
					// the write response.
					if (writeResponse.Find(R => R.Name.Equals("zero_span_data")) == null)
					{
						if (Controller != null && Controller.ResourceProvider != null)
						{
							string errorMessage = Controller.ResourceProvider.GetString("Zerospan_respose_string");
							// Write in response is null Or Bad
							_Log.Error("ExcecuteMethod :: OnNext : Write Writeresponse status code is null Or Response is bad", LogType.EXCEPTION);
							Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, errorMessage, "MethodCancelledPage", "ErrorPage", callback);
							return;
						}
					}
					else
					{
						// The read-back reuses ReadZeroSpanValue with a list holding only
						// zero_span_data.
						DpiList<ReadSpecifier> specifierList = new DpiList<ReadSpecifier>();
						specifierList.Add(new ReadSpecifier("zero_span_data"));
						ReadZeroSpanValue(specifierList, delegate(DpiList<ReadResult> zeroSpanReadResponse)
						{
							if (zeroSpanReadResponse == null)
							{
								_Log.Error("ExcecuteMethod :: OnNext : readResponse is Null.", LogType.EXCEPTION);
								Wizard.AddMethodPage("MethodCancelledPage");
								callback();
								return;
							}

							// Status, null and missing-item handling follows the same pattern as
							// the first read.
							if (zeroSpanReadResponse.Find(R => R.IsStatusBad()) != null)
							{
								_Log.Error("ExcecuteMethod :: OnNext : Read Response status code is null Or Responce is bad", LogType.EXCEPTION);
                                Wizard.LoadAbortOrErrorPageAfterReadFail(zeroSpanReadResponse, string.Empty, "MethodCancelledPage", "ErrorPage", callback);
								return;
							}

							ReadResult item = zeroSpanReadResponse.Find(R => R.Name.Equals("zero_span_data"));

							// Only the presence of a non-null value is checked here; it is not
							// compared with the byte that was written.
							if (item == null || item.GetValue() == null)
							{
								if (Controller != null && Controller.ResourceProvider != null)
								{
									string errorMessage = Controller.ResourceProvider.GetString("Zerospan_respose_string");
									//Null value in response is considered as Bad
									_Log.Error("ExcecuteMethod :: OnNext : Read Response status code is null Or Responce is bad", LogType.EXCEPTION);
									Wizard.LoadAbortOrErrorPageAfterReadFail(zeroSpanReadResponse, errorMessage, "MethodCancelledPage", "ErrorPage", callback);
									return;
								}
							}
							// MethodCompletePage is added only after the read, the write and the
							// read-back have all passed their checks.
							Wizard.AddMethodPage("MethodCompletePage");
							callback();
						});
					}
				});
			});
        }

		/// <summary>
		/// Wraps Controller.ReadAsync in a Normal operation context and passes the response on
		/// unchanged to readCallback. If Controller or the list is null, it only logs and returns,
		/// so readCallback is not invoked.
		/// </summary>
		private void ReadZeroSpanValue(DpiList<ReadSpecifier> itemcollection, ReadResultCallback readCallback)
		{
			if (Controller == null || itemcollection == null)
            {
                _Log.Error("ExcecuteMethod :: ReadZeroSpanValue : Controller or itemcollection is Null", LogType.EXCEPTION);
				return;
			}

			Controller.ReadAsync(new OperationContext { OperationMode = OperationMode.Normal },
				itemcollection, (readResponse => readCallback(readResponse)));
		}
    }
}
