/*
 * Drives a Frame built on the shared device.state file through its text commands, such as
 * register, connect, read, write, status, save, load and release. Each test checks the exact
 * strings that Execute returns, and some also check the registers of the Frame's Device. Every
 * test builds its own Frame. The state file is only read here; the manufacturer test edits a
 * temporary copy instead.
 */
using System;
using System.IO;
using FdtFrame;
using Xunit;

namespace DeviceSD1.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Resolved next to the test assembly, so device.state has to be copied to the output
        /// folder; each Frame below starts from its contents.
        /// </summary>
        private static readonly string StateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.state");

        /// <summary>
        /// Returns a Frame that is already online; the assertion makes a failed connect stop the
        /// test here rather than in a later read.
        /// </summary>
        private static Frame Connected()
        {
            var frame = new Frame(StateFile);
            Assert.Equal("connected", frame.Execute("connect"));
            return frame;
        }

        [Fact]
        public void RegisterWritesTheFdtCategoriesAndUnregisterRemovesThem()
        {
            var frame = new Frame(StateFile);
            var registered = frame.Execute("register");
            Assert.Contains("FDT DTM Device", registered);
            Assert.Contains("{036d1498-387b-11d4-86e1-00e0987270b9} HART", registered);
            Assert.StartsWith("unregistered", frame.Execute("unregister"));
            // A second unregister finds nothing left to remove and reports that, instead of
            // failing.
            Assert.Equal("not registered", frame.Execute("unregister"));
        }

        [Fact]
        public void ConnectedFrameReadsAndWritesTheDevice()
        {
            var frame = Connected();
            // A read answers one 'name = value' line per requested name, joined by
            // Environment.NewLine, in the order the names were asked.
            Assert.Equal("tag = SD1" + Environment.NewLine + "gasConcentration = 12.5", frame.Execute("read tag gasConcentration"));
            Assert.Equal("tag written", frame.Execute("write tag=TANK1"));
            // Register 6 of the device holds the tag, so an online write lands in the device
            // itself.
            Assert.Equal("TANK1", frame.Device[6]);
            Assert.Contains("StatusFlag=\"ok\"", frame.Execute("status"));
            Assert.Equal("disconnected", frame.Execute("disconnect"));
        }

        [Fact]
        public void ADeviceOfAnotherManufacturerIsRefused()
        {
            var state = Path.GetTempFileName();
            // Turns the line '60 UInt16 225' into '60 UInt16 99' in a copy of the state; the
            // leading newline ties the match to the start of a line. Connect then reports
            // manufacturer 99 and fails.
            File.WriteAllText(state, File.ReadAllText(StateFile).Replace("\n60 UInt16 225", "\n60 UInt16 99"));
            var output = new Frame(state).Execute("connect");
            Assert.Contains("Connected Device :Manufacturer - 99", output);
            Assert.EndsWith("connect failed", output);
        }

        [Fact]
        public void OfflineValuesLiveInTheDataSetThatSaveAndLoadKeep()
        {
            var frame = new Frame(StateFile);
            // Offline, with no data set filled yet, a read of tag reports BadNotFound.
            Assert.StartsWith("tag: BadNotFound", frame.Execute("read tag"));
            Assert.Equal("tag written", frame.Execute("write tag=OFF1"));
            // The offline write goes only into the data set; the device register keeps SD1.
            Assert.Equal("SD1", frame.Device[6]);
            var file = Path.GetTempFileName();
            frame.Execute("save " + file);

            var other = new Frame(StateFile);
            Assert.StartsWith("loaded", other.Execute("load " + file));
            // The fresh Frame sees OFF1 only after loading the saved file, so the value travelled
            // in the data set and not through the device.
            Assert.Equal("tag = OFF1", other.Execute("read tag"));
        }

        [Fact]
        public void UnknownNamesAndValuesTheDataTypeCannotHoldAreReported()
        {
            var frame = Connected();
            Assert.Equal("nosuch: BadNotFound nosuch is not a variable of the device", frame.Execute("read nosuch"));
            // The error names the variable's data type, Float, which 'abc' cannot be parsed into.
            Assert.Equal("gasDampingValue: BadTypeMismatch The value 'abc' cannot be held by gasDampingValue (Float)", frame.Execute("write gasDampingValue=abc"));
            Assert.StartsWith("Unknown command 'bogus'", frame.Execute("bogus"));
        }

        [Fact]
        public void ReleaseDisconnectsAndEndsTheDtm()
        {
            var frame = Connected();
            Assert.Equal("released", frame.Execute("release"));
            Assert.False(frame.Dtm.IsOnline);
            // After release the DTM is offline, and any further command is answered with this
            // fixed text instead of reaching the device.
            Assert.Equal("The DTM is released", frame.Execute("read tag"));
        }
    }
}
