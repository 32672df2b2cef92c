/*
 * Runs the DTM's transfer jobs through Frame commands and checks the resulting XML text and device
 * registers. The jobs are compare, upload, download, cancel, parameter export and import, printing
 * and single item access. Uploaded is the common starting point: a connected Frame whose data set
 * has been filled from the device. The cancel test uses GatedChannel to hold the device
 * communication in the middle of the upload. It also reads private fields by reflection to wait
 * until the upload is registered.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FdtFrame;
using Jigfdt.Fdt100;
using Xunit;

namespace DeviceSD1.Tests
{
    public class JobTests
    {
        private static readonly string StateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.state");

        private static Frame Uploaded()
        {
            var frame = new Frame(StateFile);
            Assert.Equal("connected", frame.Execute("connect"));
            Assert.EndsWith("uploaded", frame.Execute("upload"));
            return frame;
        }

        [Fact]
        public void CompareAfterUploadIsEqualUntilTheDeviceChanges()
        {
            var frame = Uploaded();
            Assert.Contains("StatusFlag=\"equal\"", frame.Execute("compare"));
            // Changing the device's tag after the upload makes compare see a difference and name
            // both values.
            frame.Device[6] = "CHANGED";
            var compare = frame.Execute("compare");
            Assert.Contains("StatusFlag=\"notEqual\"", compare);
            Assert.Contains("Name=\"tag\" Descriptor=\"Dtm value = SD1, Device value = CHANGED\"", compare);
        }

        [Fact]
        public void CompareWithoutADataSetReportsTheOfflineReadError()
        {
            var frame = new Frame(StateFile);
            frame.Execute("connect");
            // Without an upload there is no data set, so compare reports the offline read error.
            Assert.Contains("Failed to read dtm instance data set.", frame.Execute("compare"));
        }

        [Fact]
        public void DownloadBringsTheDataSetToTheDevice()
        {
            var frame = Uploaded();
            frame.Execute("disconnect");
            // The write is made offline, so it goes into the data set; download then carries DL to
            // register 6.
            frame.Execute("write tag=DL");
            frame.Execute("connect");
            Assert.EndsWith("downloaded", frame.Execute("download"));
            Assert.Equal("DL", frame.Device[6]);
        }

        [Fact]
        public void CancelStopsARunningUpload()
        {
            var frame = new Frame(StateFile);
            frame.Execute("connect");
            // The gated channel takes over the DTM's communication and forwards each request to
            // the Frame.
            var channel = new GatedChannel(frame);
            frame.Dtm.SetCommunication(channel);
            // The upload runs on another thread because it blocks inside the channel until Release
            // is set.
            var upload = Task.Run(() => frame.Execute("upload"));
            Assert.True(channel.Entered.Wait(10000));
            // The device may reach the channel before the DTM and the job have taken note of the running upload.
            var jobs = (IDictionary)Field(Field(Field(frame.Dtm, "_DeviceModel"), "_JobManager"), "_Jobs");
            Assert.True(SpinWait.SpinUntil(() => Field(frame.Dtm, "_Transfer") != null
                && jobs.Values.Cast<object>().All(job => Field(job, "_DeviceAsyncResult") != null), 10000));
            // Cancel is issued while the request is still held in the channel. Only then is the
            // channel released, so the upload sees the cancel when it resumes.
            frame.Dtm.CancelTransfer();
            channel.Release.Set();
            Assert.Contains("error: Upload cancelled", upload.Result);
            frame.Execute("disconnect");
            // The cancelled upload left no data set behind, so the offline read finds nothing.
            Assert.StartsWith("tag: BadNotFound", frame.Execute("read tag"));
        }

        [Fact]
        public void ParametersGoOutAndComeBackIntoTheDataSet()
        {
            var frame = Uploaded();
            var parameters = frame.Execute("get-params");
            // Spaces and newlines are stripped so that the match ignores formatting; the tag's
            // value comes out as a VisibleString.
            Assert.Contains("Name=\"tag\"><SemanticInformation><SemanticInformationApplicationDomain=\"DTMMaster\"SemanticId=\"tag\"/></SemanticInformation><Value><VariantDataType=\"VisibleString\"><StringData><String>SD1</String>",
                parameters.Replace(" ", "").Replace(Environment.NewLine, ""));
            Assert.Contains("<EnumeratorEntry Index=\"139\" Name=\"ppm\" />", parameters);
            var file = Path.GetTempFileName();
            // Setting the exported text with SD1 replaced by PARAM writes PARAM into the data set,
            // which the offline read then shows.
            File.WriteAllText(file, parameters.Replace("<String>SD1</String>", "<String>PARAM</String>"));
            Assert.Equal("parameters set", frame.Execute("set-params " + file));
            frame.Execute("disconnect");
            Assert.Equal("tag = PARAM", frame.Execute("read tag"));

            // A renamed parameter is unknown to the DTM and is rejected with an error.
            File.WriteAllText(file, parameters.Replace("Name=\"tag\"", "Name=\"nosuch\""));
            Assert.Contains("error: Unknown Parameters are Changed", frame.Execute("set-params " + file));
            // With the tag's value removed, the import is not applied.
            File.WriteAllText(file, parameters.Replace("<String>SD1</String>", ""));
            Assert.Equal("parameters not set", frame.Execute("set-params " + file));
        }

        [Fact]
        public void PrintDocumentsThePackagesGroupsWithTheirValues()
        {
            var frame = new Frame(StateFile);
            frame.Execute("connect");
            // print takes a function id. 101 gives the Identification group, 100 a document with
            // ranges and 102 the device status.
            var document = frame.Execute("print 101");
            Assert.Contains("<DocumentVariables Name=\"Identification\">", document);
            Assert.Contains("<DocumentVariable Name=\"Tag\" Descriptor=\"Tag\" Display=\"SD1\" StatusFlag=\"Valid\" />", document);
            Assert.Contains("<LowerRange><NumberData><Number>0</Number>", frame.Execute("print 100").Replace(" ", "").Replace(Environment.NewLine, ""));
            Assert.Contains("<DocumentVariable Name=\"Device status\" Descriptor=\"Device status\" Display=\"Good\"", frame.Execute("print 102"));
        }

        [Fact]
        public void SingleDeviceDataItemsAreListedReadAndWritten()
        {
            var frame = new Frame(StateFile);
            frame.Execute("connect");
            Assert.Contains("Id=\"6\" Name=\"tag\"", frame.Execute("items"));
            Assert.Contains("<String>SD1</String>", frame.Execute("item-read 6"));
            // The item write answers with GOOD quality and lands in register 6.
            Assert.Contains("QualityBits=\"GOOD\"", frame.Execute("item-write 6=ITEM"));
            Assert.Equal("ITEM", frame.Device[6]);
            // An unknown item id gives an error text in the answer rather than an exception.
            Assert.Contains("ErrorText=\"Item not found\"", frame.Execute("item-read 99"));
        }

        [Fact]
        public void AnItemWriteOfAValueTheItemCannotHoldIsRefused()
        {
            var frame = new Frame(StateFile);
            frame.Execute("connect");
            var before = frame.Device[1];
            // Item 1 cannot hold ABC, so the write answers BAD and the register keeps its earlier
            // value.
            Assert.Contains("QualityBits=\"BAD\"", frame.Execute("item-write 1=ABC"));
            Assert.Equal(before, frame.Device[1]);
        }

        private static object Field(object target, string name)
        {
            // Climbs the type hierarchy because GetField with NonPublic does not return private
            // fields declared in base classes; null is returned when no type has the field.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null) return field.GetValue(target);
            }
            return null;
        }

        private class GatedChannel : IFdtCommunication
        {
            private readonly Frame _Frame;
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            public GatedChannel(Frame frame) { _Frame = frame; }

            /// <summary>
            /// Counts the requests made across threads.
            /// </summary>
            private int _Count;

            /// <summary>Holds the second transaction, when the upload is surely under way, until released.</summary>
            public string TransactionRequest(string request)
            {
                // Interlocked lets exactly one call see 2, even when requests come from several
                // threads; every other call passes straight to the Frame.
                if (Interlocked.Increment(ref _Count) == 2)
                {
                    Entered.Set();
                    Release.Wait();
                }
                return _Frame.TransactionRequest(request);
            }
        }
    }
}
