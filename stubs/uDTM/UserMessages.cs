// Stand-in for the uDTM framework's FDT user-message and audit-trail documents (uDTM.DataTypes): what the
// user interface sends the frame to show a dialog or log a change. Plain classes; ToString() gives XML.
using System.Collections.Generic;
using System.Xml.Serialization;
using uDTM.Common;
using DpiButtons = uDPI.Common.MessageButtons;
using DpiMessageType = uDPI.Common.MessageType;
using DpiResult = uDPI.Common.MessageBoxResult;

namespace uDTM.DataTypes
{
    /// <summary>The FDT name of the device framework's buttons: the same values.</summary>
    public struct MessageButtons
    {
        private readonly DpiButtons _Value;
        private MessageButtons(DpiButtons value) { _Value = value; }
        public static readonly MessageButtons OK = new MessageButtons(DpiButtons.OK);
        public static implicit operator DpiButtons(MessageButtons buttons) { return buttons._Value; }
    }

    /// <summary>The FDT name of the device framework's message types: the same values.</summary>
    public struct MessageType
    {
        private readonly DpiMessageType _Value;
        private MessageType(DpiMessageType value) { _Value = value; }
        public static readonly MessageType Information = new MessageType(DpiMessageType.Information);
        public static implicit operator DpiMessageType(MessageType type) { return type._Value; }
    }

    /// <summary>The FDT name of a dialog's result: the same values as the device framework's.</summary>
    public struct ResultMessage
    {
        private readonly DpiResult _Value;
        private ResultMessage(DpiResult value) { _Value = value; }
        public static readonly ResultMessage Cancel = new ResultMessage(DpiResult.Cancel);
        public static implicit operator DpiResult(ResultMessage result) { return result._Value; }
        public static implicit operator ResultMessage(DpiResult result) { return new ResultMessage(result); }
    }

    public enum ResultStatus { InProgress, Done }

    public class TextLine { [XmlAttribute] public string String { get; set; } }

    public class FDTUserMessage : XmlDataContract
    {
        [XmlAttribute] public string Title { get; set; }
        public List<TextLine> TextLine { get; set; }
        [XmlAttribute] public DpiButtons MessageButtons { get; set; }
        [XmlAttribute] public DpiMessageType MessageType { get; set; }
        [XmlAttribute] public DpiResult MessageDefault { get; set; }
        [XmlAttribute] public DpiResult ResultMessage { get; set; }
        [XmlAttribute] public ResultStatus ResultStatus { get; set; }
    }

    public class FDTUserMessageRoot : XmlDataContract
    {
        public FDTUserMessage FDTUserMessage { get; set; }
    }

    public class AuditTrailVariable { [XmlAttribute] public string Display { get; set; } }
    public class ChangedFrom { public AuditTrailVariable AuditTrailVariable { get; set; } }
    public class ChangedTo { public AuditTrailVariable AuditTrailVariable { get; set; } }

    public class AuditTrailVariableEvent
    {
        [XmlAttribute] public string Name { get; set; }
        public ChangedFrom ChangedFrom { get; set; }
        public ChangedTo ChangedTo { get; set; }
    }

    public class AuditTrailFunctionEvent { [XmlAttribute] public string Display { get; set; } }

    public class AuditTrailEvent
    {
        [XmlAttribute] public string Descriptor { get; set; }
        public AuditTrailVariableEvent AuditTrailVariableEvent { get; set; }
        public AuditTrailFunctionEvent AuditTrailFunctionEvent { get; set; }
    }

    public class FdtAuditTrail : XmlDataContract
    {
        public AuditTrailEvent AuditTrailEvent { get; set; }
    }
}
