/*
 * xUnit tests that load the device logic types by name and drive them only through the framework's
 * interfaces IMethodPage and IWidgetMediator. A FakeController hands out queued read and write
 * responses and records every write batch and every registered control. A private Wizard records
 * the pages added and the arguments of each failure call. The zero-span tests trace one run of the
 * method across good, failed, badly typed and unconfirmed responses. The device-image tests check
 * which model image is made visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.DataTypes;
using uDPI.UI;
using Xunit;

namespace DeviceSD1.Tests
{
    /// <summary>The device logic (004) as the framework loads it: by type name, through its interfaces.</summary>
    public class DeviceLogicTests
    {
        private readonly FakeLog _Log = new FakeLog();
        private readonly FakeController _Controller;
        private readonly Wizard _Wizard = new Wizard();
        /// <summary>
        /// Counts calls of the callback passed to OnNext, so a test can check that the method
        /// signalled its end exactly once.
        /// </summary>
        private int _Callbacks;

        public DeviceLogicTests()
        {
            // This is set in the constructor because a C# field initializer cannot refer to
            // another instance field such as _Log.
            _Controller = new FakeController(_Log);
        }

        private static object Create(string typeName, params object[] args)
        {
            // Builds an assembly-qualified name, for example "ExcecuteMethod" gives
            // "DeviceSD1.BL.ExcecuteMethod, DeviceSD1.BL". throwOnError is true, so an unknown
            // name fails the test with an exception instead of passing null to Activator, which
            // then picks the constructor that matches args.
            return Activator.CreateInstance(Type.GetType("DeviceSD1.BL." + typeName + ", DeviceSD1.BL", true), args);
        }

        private void RunZeroSpanMethod()
        {
            var page = (IMethodPage)Create("ExcecuteMethod", _Log);
            // Wizard and Controller are set before OnNext because the assertions depend on the
            // page using these fakes during that call.
            page.Wizard = _Wizard;
            page.Controller = _Controller;
            page.OnNext(() => _Callbacks++);
        }

        private static DpiList<WriteResult> Written(params string[] names)
        {
            // Gives one Good result per name, with null as the third argument. Written() with no
            // names gives an empty response, which the unconfirmed-write test uses.
            return new DpiList<WriteResult>(names.Select(name => new WriteResult(name, StatusCode.Good, null)));
        }

        [Fact]
        public void ZeroSpanEndsTheAlarmTestEntersMaintenanceAndCompletes()
        {
            // First read: the device is not in maintenance (mainte_data 0) and the alarm test is
            // on (alarm_test_data 1). The queued write confirms all three items, and the second
            // read reports zero_span_data 1.
            _Controller.ReadResponses.Enqueue(new DpiList<ReadResult> { FakeController.Read("mainte_data", (byte)0), FakeController.Read("alarm_test_data", (byte)1) });
            _Controller.WriteResponses.Enqueue(Written("alarm_test_data", "mainte_data", "zero_span_data"));
            _Controller.ReadResponses.Enqueue(new DpiList<ReadResult> { FakeController.Read("zero_span_data", (byte)1) });

            RunZeroSpanMethod();

            // Single() also asserts that exactly one write batch was sent, so the three values
            // must go out together.
            var written = _Controller.Writes.Single().Select(w => w.Name + "=" + w.GetValue());
            // From the reads above, the method is expected to switch the alarm test off, set
            // maintenance to 1 and start the zero-span, in that order.
            Assert.Equal(new[] { "alarm_test_data=0", "mainte_data=1", "zero_span_data=1" }, written);
            Assert.Equal(new[] { "MethodCompletePage" }, _Wizard.Pages);
            Assert.Equal(1, _Callbacks);
        }

        [Fact]
        public void ZeroSpanLoadsTheAbortOrErrorPageWhenTheFirstReadFails()
        {
            // A read that fails with BadCommunicationError carries a null value.
            var response = new DpiList<ReadResult> { FakeController.Read("mainte_data", null, StatusCode.BadCommunicationError) };
            _Controller.ReadResponses.Enqueue(response);

            RunZeroSpanMethod();

            // The wizard must receive this exact response object and the pages MethodCancelledPage
            // and ErrorPage. No write may be sent after a failed read.
            Assert.Same(response, _Wizard.FailedRead);
            Assert.Equal("MethodCancelledPage/ErrorPage", _Wizard.FailPages);
            Assert.Empty(_Controller.Writes);
        }

        [Fact]
        public void ZeroSpanIsCancelledWhenAValueIsNoByte()
        {
            // mainte_data comes back as the string "on" instead of a byte, which is expected to
            // cancel the method: the cancelled page is added, the callback runs once and nothing
            // is written.
            _Controller.ReadResponses.Enqueue(new DpiList<ReadResult> { FakeController.Read("mainte_data", "on"), FakeController.Read("alarm_test_data", (byte)0) });

            RunZeroSpanMethod();

            Assert.Equal(new[] { "MethodCancelledPage" }, _Wizard.Pages);
            Assert.Equal(1, _Callbacks);
            Assert.Empty(_Controller.Writes);
        }

        [Fact]
        public void ZeroSpanFailsWhenTheDeviceDidNotConfirmTheZeroSpanWrite()
        {
            // Maintenance is already 1 and the alarm test is already 0, so the expected batch
            // holds only zero_span_data.
            _Controller.ReadResponses.Enqueue(new DpiList<ReadResult> { FakeController.Read("mainte_data", (byte)1), FakeController.Read("alarm_test_data", (byte)0) });
            // An empty write response confirms no item, so the write counts as failed.
            var response = Written();
            _Controller.WriteResponses.Enqueue(response);

            RunZeroSpanMethod();

            Assert.Equal(new[] { "zero_span_data" }, _Controller.Writes.Single().Select(w => w.Name));
            Assert.Same(response, _Wizard.FailedWrite);
            // The failure must carry this exact message text as passed to the wizard.
            Assert.Equal("text of Zerospan_respose_string", _Wizard.FailMessage);
        }

        private Dictionary<string, FakeControl> ImageControls()
        {
            // Five image controls are keyed by name and registered with the controller so that the
            // mediator can find them there.
            var controls = new[] { "SDGP", "SDEC", "SDGH", "SDOX", "SDRI" }.ToDictionary(name => name, name => new FakeControl(name));
            foreach (var control in controls.Values) _Controller.AddControl(control);
            return controls;
        }

        [Fact]
        public void DeviceImageShowsOnlyTheImageOfTheModelRead()
        {
            var controls = ImageControls();
            var mediator = (IWidgetMediator)Create("SDHARTDeviceImageMediator", "DeviceImage", _Controller, _Log);

            // A Model_data value of "SD-1 (OX)" should leave only the SDOX image visible, with all
            // others hidden.
            mediator.OnPostReadAction(this, new ReadResultItemsEventArgs(new DpiList<ReadResult> { FakeController.Read("Model_data", "SD-1 (OX)") }));

            Assert.Equal(new[] { "SDOX" }, controls.Values.Where(c => c.Visible).Select(c => c.Definition.Name));
        }

        [Fact]
        public void DeviceImageStaysAsItIsWhenTheReadFailed()
        {
            var controls = ImageControls();
            // SDGP starts out visible so the test can show that nothing is changed.
            controls["SDGP"].Visible = true;
            var mediator = (IWidgetMediator)Create("SDHARTDeviceImageMediator", "DeviceImage", _Controller, _Log);

            // Model_data is good, but another item in the same batch failed, so the whole read is
            // expected to be ignored and exactly one error logged.
            mediator.OnPostReadAction(this, new ReadResultItemsEventArgs(new DpiList<ReadResult>
            {
                FakeController.Read("Model_data", "SD-1 (OX)"), FakeController.Read("Serial_data", null, StatusCode.BadDeviceFailure)
            }));

            Assert.Equal(new[] { "SDGP" }, controls.Values.Where(c => c.Visible).Select(c => c.Definition.Name));
            Assert.Single(_Log.Errors);
        }

        /// <summary>
        /// Records calls instead of showing pages. The IsWidgetEnabled setter and
        /// SetActionButtonState discard their input, and neither failure method invokes its
        /// callback.
        /// </summary>
        private class Wizard : IWizard
        {
            public List<string> Pages { get; } = new List<string>();
            public DpiList<ReadResult> FailedRead { get; private set; }
            public DpiList<WriteResult> FailedWrite { get; private set; }
            public string FailMessage { get; private set; }
            public string FailPages { get; private set; }
            public bool IsWidgetEnabled { set { } }
            public void SetActionButtonState(MethodPageButtonState state) { }
            public void AddMethodPage(string pageName) { Pages.Add(pageName); }

            public void LoadAbortOrErrorPageAfterReadFail(DpiList<ReadResult> response, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback callback)
            {
                // The two page names are joined as "abort/error" so that one string assertion
                // checks both.
                FailedRead = response; FailMessage = customErrorMsg; FailPages = abortPage + "/" + errorPage;
            }

            public void LoadAbortOrErrorPageAfterWriteFail(DpiList<WriteResult> response, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback callback)
            {
                FailedWrite = response; FailMessage = customErrorMsg; FailPages = abortPage + "/" + errorPage;
            }
        }
    }
}
