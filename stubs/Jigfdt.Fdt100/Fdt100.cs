// Stand-in for the FDT 1.x frame/DTM interfaces (Jigfdt.Fdt100): only what the project and the frame
// stand-in (stubs/FdtFrame) call. Documents cross these interfaces as XML strings.
namespace Jigfdt.Fdt100
{
    /// <summary>The DTM as the frame sees it.</summary>
    public interface IDtm
    {
        bool SetEnvironment(string systemTag, IFdtContainer container);
        bool InitNew(string deviceType);
        string GetFunctions(string operationState);
        bool PrepareToRelease();
    }

    /// <summary>The frame as the DTM sees it; the frame's object also implements IDtmEvents and IFdtActiveX.</summary>
    public interface IFdtContainer { }

    /// <summary>Events the DTM raises at the frame.</summary>
    public interface IDtmEvents
    {
        void OnOnlineStateChanged(string systemTag, bool online);
        void OnProgress(string systemTag, short percent, string message, bool show);
        void OnErrorMessage(string systemTag, string message);
    }

    /// <summary>The frame's dialogs: it shows a user message document and answers with the chosen result.</summary>
    public interface IFdtDialog
    {
        string UserDialog(string systemTag, string userMessage);
    }

    /// <summary>The frame's audit trail.</summary>
    public interface IDtmAuditTrailEvents
    {
        void OnAuditTrailEvent(string systemTag, string auditTrailEvent);
    }

    /// <summary>The frame's host for the DTM's user interfaces.</summary>
    public interface IFdtActiveX
    {
        bool CloseActiveXControlRequest(string invokeId);
    }

    /// <summary>A communication channel of the frame: one transaction, a request document in, a response document out.</summary>
    public interface IFdtCommunication
    {
        string TransactionRequest(string request);
    }

    /// <summary>The DTM's user interface control.</summary>
    public interface IDtmActiveXControl
    {
        bool Init(string invokeId, string functionCall, IDtm dtm);
        bool PrepareToRelease();
    }
}
