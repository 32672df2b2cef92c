// Stand-in for the uDPI framework's device (uDPI.Device): the device a package describes, as the
// business object (server device) uses it. Written from how the project calls it.
using System;
using uDPI.Common;
using uDPI.Communication;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Localization;

namespace uDPI.Device
{
    public class AssemblyPackageInformation
    {
        public AssemblyPackageInformation(string packageName, string version, string publicKeyToken, string path)
        {
            PackageName = packageName; Version = version; PublicKeyToken = publicKeyToken; Path = path;
        }
        public string PackageName { get; }
        public string Version { get; }
        public string PublicKeyToken { get; }
        public string Path { get; }
    }

    public class DeviceIdentity
    {
        public int VendorCode { get; set; }
        public int DeviceTypeCode { get; set; }
        public int SoftwareRevision { get; set; }
        public int BoardType { get; set; }
    }

    public interface IDeviceBase : IDisposable
    {
        FDADeviceConfiguration FDADeviceConfiguration { get; }
        IResourceProvider ResourceProvider { get; }
        DeviceDefinition DeviceDefinition { get; }
        bool Initialize();
        bool IsFeatureSetMatch(string includeIf);
        string GetFormattedText(string formatter, string value, string displayFormat);
    }

    public interface IServerDevice : IDeviceBase
    {
        DeviceContainer Container { get; }
        FeatureManager FeatureManager { get; }
        FormatterManager FormatterManager { get; }
        bool EnableCommunication(IOnlineCommunicationChannel channel);
        bool DisableCommunication();
        IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback readCallback, AsyncCallback callback, object asyncState);
        IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback writeCallback, AsyncCallback callback, object asyncState);
        IAsyncResult BeginUpload(Guid transactionId, Action<ProgressInfo> progress, Action<AbortMessage> abort, Action<string> error, AsyncCallback callback, object asyncState);
        bool EndUpload(IAsyncResult asyncResult);
        IAsyncResult BeginDownload(Guid transactionId, Action<ProgressInfo> progress, Action<AbortMessage> abort, Action<string> error, AsyncCallback callback, object asyncState);
        bool EndDownload(IAsyncResult asyncResult);
        void CancelUploadDownload(IAsyncResult asyncResult);
    }
}
