/*
 * Checks that the DTM's asynchronous jobs finish with a failure result, instead of hanging, in
 * several fault cases. The cases are a model with no device, empty item lists, and a device state
 * edited to lack values or to report a fault. Every job runs through Ends, which allows it twenty
 * seconds before the test fails. FrameOn applies a text edit to a temporary copy of device.state,
 * so each fault case gets its own state while the shared file is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DeviceSD1.DTMBO.DeviceModel;
using FdtFrame;
using uDTM.DataTypes;
using Xunit;

namespace DeviceSD1.Tests
{
    public class JobFaultTests
    {
        private static readonly string StateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.state");

        /// <summary>A frame on the device state edited as given.</summary>
        private static Frame FrameOn(Func<string, string> edit)
        {
            var state = Path.GetTempFileName();
            File.WriteAllText(state, edit(File.ReadAllText(StateFile)));
            return new Frame(state);
        }

        private static T Ends<T>(Func<T> job)
        {
            // Running the job on the thread pool lets a job that never completes fail the test
            // after 20000 ms instead of blocking it. Result rethrows any exception of the job
            // wrapped in an AggregateException.
            var run = Task.Run(job);
            Assert.True(run.Wait(20000), "the job never ended");
            return run.Result;
        }

        [Fact]
        public void JobsOfAModelWithoutADeviceEndAsFailures()
        {
            var dtm = new Frame(StateFile).Dtm;
            // The model is built straight on the DTM with no device connected, with 1033 as its
            // language id.
            var model = new DeviceDtmBOModel(dtm, dtm, AppDomain.CurrentDomain.BaseDirectory, 1033);
            // Every Begin/End pair gets null or empty arguments and must still end, with a failure
            // status, false or null.
            Assert.Equal(StatusFlag.failure, Ends(() => model.EndGetDeviceStatus(model.BeginGetDeviceStatus(null, null))).DtmDeviceStatus.StatusFlag);
            Assert.False(Ends(() => model.EndValidateDevice(model.BeginValidateDevice(Guid.NewGuid(), _ => { }, null, null))));
            Assert.False(Ends(() => model.EndUploadRequest(model.BeginUploadRequest(Guid.NewGuid(), null, null, null, null, null))));
            Assert.False(Ends(() => model.EndDownloadRequest(model.BeginDownloadRequest(Guid.NewGuid(), null, null, null, null, null))));
            Assert.Null(Ends(() => model.EndSingleDeviceDataRead(model.BeginSingleDeviceDataRead(new DtmItemSelectionList(), null, null))));
        }

        [Fact]
        public void EmptyItemReadsAndWritesEnd()
        {
            var frame = new Frame(StateFile);
            frame.Execute("connect");
            // An empty selection still yields a DtmItemList document, and so does an empty item
            // list on write.
            Assert.Contains("<DtmItemList", Ends(() => frame.Dtm.ReadItems(new DtmItemSelectionList().ToString())));
            Assert.Contains("<DtmItemList", Ends(() => frame.Dtm.WriteItems(new DtmItemList { DtmItem = new List<DtmItem>() }.ToString())));
        }

        [Fact]
        public void ADeviceWithoutADeviceTypeIsRefused()
        {
            // Removing the line '12 UInt16 181' leaves the device without a device type code, so
            // connect fails.
            var frame = FrameOn(state => state.Replace("\n12 UInt16 181", ""));
            var output = Ends(() => frame.Execute("connect"));
            Assert.Contains("Device with invalid device type code is connected.", output);
            Assert.EndsWith("connect failed", output);
        }

        [Fact]
        public void AFaultOrAFailedReadOfTheDeviceIsReportedAsSuch()
        {
            // The state reports Failed in item 0 and loses item 5. Status then shows a device
            // failure, and the gas concentration is printed with StatusFlag Failed while it still
            // displays 12.50.
            var frame = FrameOn(state => state.Replace("\n0 String Good", "\n0 String Failed").Replace("\n5 Float 0", ""));
            frame.Execute("connect");
            Assert.Contains("StatusFlag=\"failure\" DeviceFailure=\"True\" Tag=\"\" ErrorText=\"Failed\"", frame.Execute("status"));
            Assert.Contains("<DocumentVariable Name=\"Gas concentration\" Descriptor=\"Gas concentration\" Display=\"12.50\" StatusFlag=\"Failed\">", frame.Execute("print 100"));
        }
    }
}
