/*
 * Checks that DeviceSD1FrameUi, built on a Frame's DTM cast to IUDtmUIConnector, passes message
 * boxes, progress, audit trail entries, reads, writes and launches through to the Frame. It also
 * checks that the answers come back. xUnit creates a new class instance for each test, so each
 * test gets a fresh Frame and UI from the constructor. What the UI sent is seen in the text of the
 * Frame's status command. The Frame's DialogAnswer sets the reply that a message box receives.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using DeviceSD1.UI;
using FdtFrame;
using Jigfdt.Fdt100;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDTM.Common;
using uDTM.Core;
using Xunit;

namespace DeviceSD1.Tests
{
    public class FrameUiTests
    {
        private static readonly string StateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.state");
        /// <summary>
        /// One Frame per test instance; its Dtm is the object the frame UI talks to.
        /// </summary>
        private readonly Frame _Frame = new Frame(StateFile);
        private readonly DeviceSD1FrameUi _FrameUi;

        public FrameUiTests()
        {
            // The Logger is given the temporary path as its folder.
            _FrameUi = new DeviceSD1FrameUi((IUDtmUIConnector)_Frame.Dtm, new Logger("tests", Path.GetTempPath()));
        }

        [Fact]
        public void AMessageBoxReachesTheFrameAndItsAnswerComesBack()
        {
            // DialogAnswer is the text the Frame replies with; 'No' comes back as
            // MessageBoxResult.No.
            _Frame.DialogAnswer = "No";
            Assert.Equal(MessageBoxResult.No, _FrameUi.ShowMessageBox("Apply the changes?", "SD-1", MessageButtons.YesNo, MessageType.Question));
            var shown = _Frame.Execute("status");
            // The status text carries the message box as XML attributes, so the title, the text
            // and the buttons can each be matched.
            Assert.Contains("Title=\"SD-1\"", shown);
            Assert.Contains("String=\"Apply the changes?\"", shown);
            Assert.Contains("MessageButtons=\"YesNo\"", shown);
        }

        [Fact]
        public void ADialogAnswerThatNamesNoResultGivesError()
        {
            // An empty answer and an answer that names no MessageBoxResult ('Later') must both
            // give Error, for every overload of ShowMessageBox.
            foreach (var answer in new[] { "", "Later" })
            {
                _Frame.DialogAnswer = answer;
                Assert.Equal(MessageBoxResult.Error, _FrameUi.ShowMessageBox("Apply?"));
                Assert.Equal(MessageBoxResult.Error, _FrameUi.ShowMessageBox("Apply?", "SD-1"));
                Assert.Equal(MessageBoxResult.Error, _FrameUi.ShowMessageBox("Apply?", "SD-1", MessageButtons.YesNo, MessageType.Question));
                // Even with MessageBoxResult.Yes passed as the last argument, an unusable answer
                // gives Error.
                Assert.Equal(MessageBoxResult.Error, _FrameUi.ShowMessageBox("Apply?", "SD-1", MessageButtons.YesNo, MessageType.Question, MessageBoxResult.Yes));
            }
        }

        [Fact]
        public void ProgressAndAuditTrailReachTheFrame()
        {
            // ShowProgress returns the transaction id that later updates must carry; the opening
            // call shows in the status as 0% with its text.
            var id = _FrameUi.ShowProgress("Writing", null);
            _FrameUi.UpdateProgress(new ProgressInfo { PercentComplete = 40, TransactionId = id, Message = "tag" });
            // An update under a different transaction id is dropped, so 'other' never appears in
            // the status.
            _FrameUi.UpdateProgress(new ProgressInfo { PercentComplete = 90, TransactionId = Guid.NewGuid(), Message = "other" });
            _FrameUi.NotifyAuditTrailEvents(new DpiList<AuditTrailNotification> { new ParameterChangeNotification {
                BeforeChange = new ParameterDescription("tag", "SD1", ""), AfterChange = new ParameterDescription("tag", "TANK1", "") } }, "Apply", true);
            _FrameUi.EndShowProgress(new ProgressInfo { PercentComplete = 100, TransactionId = id });
            var shown = _Frame.Execute("status");
            Assert.Contains("progress 0% Writing", shown);
            Assert.Contains("progress 40% tag", shown);
            Assert.DoesNotContain("other", shown);
            // The status text is XML, so the ampersand between name and value shows as &amp;.
            Assert.Contains("Name: tag &amp; Value: TANK1", shown);
            Assert.Contains("progress ended", shown);
        }

        [Fact]
        public void EveryChangeOfAnApplyIsLoggedInTheAuditTrail()
        {
            _FrameUi.NotifyAuditTrailEvents(new DpiList<AuditTrailNotification> {
                new ParameterChangeNotification { BeforeChange = new ParameterDescription("tag", "SD1", ""), AfterChange = new ParameterDescription("tag", "TANK1", "") },
                new ParameterChangeNotification { BeforeChange = new ParameterDescription("mainte_data", "0", ""), AfterChange = new ParameterDescription("mainte_data", "1", "") } }, "Apply", true);
            var shown = _Frame.Execute("status");
            // Two notifications give two entries, each carrying the 'Apply' descriptor passed to
            // NotifyAuditTrailEvents.
            Assert.Equal(2, Regex.Matches(shown, "Descriptor=\"Apply\"").Count);
            Assert.Contains("Name: tag &amp; Value: TANK1", shown);
            Assert.Contains("Name: mainte_data &amp; Value: 1", shown);
        }

        [Fact]
        public void ReadAndWriteThroughTheFrameUiReachTheDevice()
        {
            _Frame.Execute("connect");
            // Online mode sends the reads and writes to the connected device rather than to the
            // data set.
            var online = new OperationContext { OperationMode = OperationMode.Online };
            _FrameUi.Write(online, new DpiList<WriteSpecifier> { new WriteSpecifier("mainte_data", new ByteValue(1)) }, out var written);
            Assert.True(written[0].IsStatusGood());
            // Register 41 holds mainte_data, and the byte 1 written through the UI arrives there.
            Assert.Equal((byte)1, _Frame.Device[41]);
            _FrameUi.Read(online, new DpiList<ReadSpecifier> { new ReadSpecifier("tag") }, out var read);
            Assert.Equal("SD1", read[0].GetValue());
        }

        [Fact]
        public void PopupsAndMethodsLaunchOnlyWhenTheDtmIsOnline()
        {
            // Both handlers write the same variable, so it records whichever launch was raised
            // last.
            string launched = null;
            _FrameUi.ShowPopup += name => launched = name;
            _FrameUi.ShowMethod += name => launched = name;
            _FrameUi.LaunchPopup("Settings");
            _FrameUi.LaunchMethod("ZeroSpan");
            // Before connect, neither the popup nor the method is launched.
            Assert.Null(launched);
            _Frame.Execute("connect");
            // Only the method is tried again once online, so launched holds its name.
            _FrameUi.LaunchMethod("ZeroSpan");
            Assert.Equal("ZeroSpan", launched);
        }

        [Fact]
        public void AnOpenUserInterfaceGetsItsMenuAndHoldsTheCommunication()
        {
            // The same DTM acts as the UI connector that each user interface opens against.
            var dtm = (IUDtmUIConnector)_Frame.Dtm;
            _Frame.Execute("connect");
            // The function call may come wrapped in FDT XML; id 1230 opens About. The call also
            // hands back the Frame as the container and the online operation mode.
            Assert.Equal("About", dtm.OnActiveXInit("ui-1", "<FDT><FunctionCall functionId=\"1230\" /></FDT>", new RefusingConnector(), out IFdtContainer container, out int mode));
            Assert.Same(_Frame, container);
            Assert.Equal((int)OperationMode.Online, mode);
            // A bare id works as well; 1231 opens OnlineMenuGroup.
            Assert.Equal("OnlineMenuGroup", dtm.OnActiveXInit("ui-2", "1231", new RefusingConnector(), out container, out mode));
            // While an open UI's connector refuses the event, the Frame cannot disconnect.
            Assert.Equal("disconnect refused", _Frame.Execute("disconnect"));
            dtm.OnActiveXRelease("ui-1");
            dtm.OnActiveXRelease("ui-2");
            // Once both UIs are released, the disconnect succeeds.
            Assert.Equal("disconnected", _Frame.Execute("disconnect"));
        }

        /// <summary>A user interface that refuses to let the communication go (the ActiveX's connector needs WPF).</summary>
        private class RefusingConnector : IUDtmBOConnector
        {
            /// <summary>
            /// Answers false to every event, which the DTM takes as a refusal to let the
            /// communication go.
            /// </summary>
            public bool NotifyDtmEvent(uDTM.DataTypes.EventTypes eventType, string eventArg) { return false; }
        }
    }
}
