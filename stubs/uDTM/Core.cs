// Stand-in for the uDTM framework's DTM/UI contracts (uDTM.Core): the DTM's information document and the
// connectors between the business object and its user interface.
using System;

namespace uDTM.Core
{
    public enum DTMState { Created, Initialized, Configured, Connected, Online }
    public enum UserLevel { Observer, Operator, Maintenance, Planning, Administrator, OEMService }

    public class FDTUserInformation { public UserLevel UserLevel { get; set; } = UserLevel.Maintenance; }
    public class UserInfo { public FDTUserInformation FDTUserInformation { get; set; } = new FDTUserInformation(); }

    /// <summary>What the DTM tells its user interface about itself.</summary>
    [Serializable]
    public class DtmInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string AssemblyName { get; set; }
        public string ActivexProgId { get; set; }
        public string DtmDevTypeID { get; set; }
        public uint LanguageID { get; set; } = 1033;
        public DTMState StateMachine { get; set; }
        public UserInfo UserInfo { get; set; } = new UserInfo();
    }
}

namespace uDTM.Core
{
    /// <summary>The user interface's side of the connection: events from the business object.</summary>
    public interface IUDtmBOConnector
    {
        bool NotifyDtmEvent(uDTM.DataTypes.EventTypes eventType, string eventArg);
    }
}

namespace uDTM.Core
{
    /// <summary>The business object's side of the connection, as its user interface calls it.</summary>
    public interface IUDtmUIConnector
    {
        string OnActiveXInit(string invokeId, string functionCall, IUDtmBOConnector boConnector, out Jigfdt.Fdt100.IFdtContainer fdtContainer, out int mode);
        void OnActiveXRelease(string invokeId);
        string GetDtmInfo();
        string ShowUserDialog(string userMessage);
        void DisplayProgressBar(short percent, string message, bool isShow);
        void LogAuditTrailEvent(string auditTrailEvent);
        void Read(string operationContext, string readSpecifiers, ref string readResults);
        void Write(string operationContext, string writeSpecifiers, ref string writeResults);
    }
}

namespace uDTMBase.Common
{
    /// <summary>Hands a loaded view to the user interface that shows it.</summary>
    public delegate void LoadViewCallback(object view);
}

namespace uDTMBase.DeviceDtm.DeviceModel
{
    /// <summary>The user-interface model of a device DTM.</summary>
    public interface IUDeviceDtmUIModel { }
}

namespace uDTMBase.DeviceDtm.DeviceDtmModel { internal static class NamespaceMarker { } }
