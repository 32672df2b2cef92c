// Stand-in for the uDTM framework's HART part (uDTM.Hart): the device identification document and the
// HART-specific DTM implementation. Written from how the project calls them.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Jigfdt.Fdt100;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.DataContracts;
using uDTM.Core;
using uDTMBase.DeviceDtm;
using uDTMBase.DeviceDtm.DeviceModel;

namespace uDTM.Hart
{
    public enum busProtocolEnum { HART }

    public class HartRegExpr { [XmlAttribute] public string Match { get; set; } }
    public class HartIdBusProtocol { [XmlAttribute] public busProtocolEnum BusProtocol { get; set; } }

    public class HartIdBusProtocolVersion
    {
        [XmlAttribute] public int UniversalCommandRevisionLevel { get; set; }
        public List<HartRegExpr> HartRegExpr { get; set; }
    }

    public class HartIdManufacturer { [XmlAttribute] public int ManufacturerIdentificationCode { get; set; } }
    public class HartIdTypeID { [XmlAttribute] public int DeviceTypeID { get; set; } }
    public class HartIdSoftwareRevision { [XmlAttribute] public int SoftwareRevision { get; set; } }
    public class HartIdHardwareRevision { [XmlAttribute] public int HardwareRevision { get; set; } }
    public class HartDeviceCommandRevisionLevel { [XmlAttribute] public int DeviceCommandRevisionLevel { get; set; } }
    public class HartDeviceFlag { public List<HartRegExpr> HartRegExpr { get; set; } }

    public class HartDeviceIdentification
    {
        [XmlAttribute] public string IdDTMSupportLevel { get; set; }
        public HartIdBusProtocol IdBusProtocol { get; set; }
        public HartIdBusProtocolVersion IdBusProtocolVersion { get; set; }
        public HartIdManufacturer IdManufacturer { get; set; }
        public HartIdTypeID IdTypeID { get; set; }
        public HartIdSoftwareRevision IdSoftwareRevision { get; set; }
        public HartIdHardwareRevision IdHardwareRevision { get; set; }
        public HartDeviceCommandRevisionLevel DeviceCommandRevisionLevel { get; set; }
        public HartDeviceFlag DeviceFlag { get; set; }
    }

    public class HartDeviceIdentifications
    {
        [XmlAttribute] public string BusCategory { get; set; }
        public List<HartDeviceIdentification> DeviceIdentification { get; set; }
    }

    public class FDTHartDeviceIdentification : XmlDataContract
    {
        public HartDeviceIdentifications DeviceIdentifications { get; set; }
    }

    /// <summary>The HART part of a device DTM: the protocol the DTM speaks on the frame's channel.</summary>
    public class UHartDeviceDtmImpln : UDeviceDtmImpl
    {
        public UHartDeviceDtmImpln(DtmInfo dtmInfo, FrameInfo frameInfo, ParentDtmInfo parentDtmInfo, IUDeviceDtmBOModel deviceModel,
            IFdtContainer fdtContainer, object package, ILogger log, UDeviceDtm2 owner)
            : base(Protocols.HART, log, owner)
        {
        }

        public override TransactionResponse ReadResponse(string response)
        {
            using (var reader = new StringReader(response))
                return (TransactionResponse)new XmlSerializer(typeof(HartTransactionResponse)).Deserialize(reader);
        }
    }
}
