/*
 * Builds the DTM business object directly, without a Frame, and reads back its HART device
 * identification and its function list as XML. SetEnvironment is called first and must return true
 * before these queries are made.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Dtm = DeviceSD1.DTMBO.DeviceSD1;

namespace DeviceSD1.Tests
{
    public class IdentificationTests
    {
        /// <summary>
        /// The same protocol id appears in the categories that the Frame's register command writes.
        /// </summary>
        private const string HartProtocolId = "{036d1498-387b-11d4-86e1-00e0987270b9}";

        [Fact]
        public void IdentifiesTheHartDeviceAndListsTheDefaultFunctions()
        {
            var dtm = new Dtm();
            Assert.True(dtm.SetEnvironment("SD1", null));

            var identification = XDocument.Parse(dtm.GetDeviceIdentificationInformation(HartProtocolId));
            Assert.Equal("225", (string)identification.Root.Descendants("IdManufacturer").Single().Attribute("ManufacturerIdentificationCode"));
            Assert.Equal("181", (string)identification.Root.Descendants("IdTypeID").Single().Attribute("DeviceTypeID"));

            var functions = XDocument.Parse(dtm.GetFunctions("online"));
            // 1231 is the online default function and 1232 the offline one; these are the ids a
            // user interface opens with.
            Assert.Equal("1231", (string)functions.Root.Element("OnlinedefaultFunctionId"));
            Assert.Equal("1232", (string)functions.Root.Element("OfflinedefaultFunctionId"));
        }
    }
}
