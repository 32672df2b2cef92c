// Stand-in for the uDPI framework's operations (uDPI.UI): what a widget event runs when the configuration names
// it (an EventSubscription's Event holds Operations, each a type name the widget controller creates with the
// operation's definition, the controller and a logger, then Executes).
using uDPI.Configuration;
using uDPI.Interfaces;
using uDPI.Log;

namespace uDPI.UI
{
    /// <summary>Asks the frame's user interface to show the method widget the operation is named after.</summary>
    public class LaunchMethodOperation : IOperation
    {
        private readonly OperationDefinition _Definition;
        private readonly IWidgetController _Controller;
        private readonly ILogger _Log;

        public LaunchMethodOperation(OperationDefinition definition, IWidgetController controller, ILogger logger)
        {
            _Definition = definition;
            _Controller = controller;
            _Log = logger;
        }

        public bool Execute()
        {
            var frameUi = _Controller?.Device?.FrameUi;
            if (frameUi == null)
            {
                _Log?.Error($"{GetType().Name}::Execute: no frame user interface to launch {_Definition.Name}");
                return false;
            }
            Launch(frameUi, _Definition.Name);
            return true;
        }

        protected virtual void Launch(IFrameUi frameUi, string name) { frameUi.LaunchMethod(name); }

        public void Dispose() { }
    }

    /// <summary>Asks the frame's user interface to show the popup widget the operation is named after.</summary>
    public class LaunchPopupOperation : LaunchMethodOperation
    {
        public LaunchPopupOperation(OperationDefinition definition, IWidgetController controller, ILogger logger)
            : base(definition, controller, logger) { }

        protected override void Launch(IFrameUi frameUi, string name) { frameUi.LaunchPopup(name); }
    }
}
