/*
 * Shows a configured "method" as a step-by-step wizard inside a widget, with Back, Next, Cancel
 * and Finish buttons. Pages are looked up by name in the widget definition and kept in a linked
 * list; each node gets its view and page object the first time Load shows it. Navigation either
 * moves along the list or adds the page named in the current page's NextPage or PreviousPage.
 * Cancel either runs the registered abort methods one at a time or inserts the cancel page, then
 * loads the page marked IsLast. Once cancelled, two flags freeze list changes and button updates
 * unless abort methods are running. Initialize must run before Launch, because only Initialize
 * sets the definition that Launch reads.
 */
using uDPI.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using uDPI.UI;
using uDPI.Common;
using uDPI.Device;
using uDPI.Extensibility;
using uDPI.Configuration;
using uDPI.Log;
using uDPI.Localization;
using System.Text;
using uDPI.Types;
using System.Threading;
using System.Windows.Threading;
namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for MethodWidget.xaml
    /// </summary>
    public partial class MethodWidget : WidgetControl, IWizard
    {
        /// <summary>
        /// The node whose view is in WidgetPlaceHolder. Only Load assigns it, and error, cancel and
        /// abort pages are inserted right after it.
        /// </summary>
        private LinkedListNode<PageNode> _CurrentPage;
        /// <summary>
        /// Set by LoadLastPage to the first node whose definition is IsLast. Dispose clears it.
        /// </summary>
        private LinkedListNode<PageNode> _MethodCompletePage;
        /// <summary>
        /// Subscriptions go to the private delegate field. FinishClick raises it with the current
        /// page's IMethodPage.
        /// </summary>
        public event OverlayFinishMethodEventHandler FinishMethodClicked
        {
            add { _FinishMethodClicked += value; }
            remove { _FinishMethodClicked -= value; }
        }
        #region Globals
        /// <summary>
        /// Pages in wizard order: Next loads the following node and Back loads the preceding one.
        /// Nodes are found by PageLayoutDefinition.Name. AddFirst and AddLast drop any node with
        /// the same name before inserting, so a name added through them appears once.
        /// </summary>
        private LinkedList<PageNode> _PageList = new LinkedList<PageNode>();
        private OverlayFinishMethodEventHandler _FinishMethodClicked;
        /// <summary>
        /// Maps each abort method name to whether it has its own GUI page. If it is non-empty when
        /// cancel completes, these methods run before the cancel page.
        /// </summary>
        private Dictionary<string, bool> _AbortMethodCollection;
        private MethodWidgetDefinition _MethodWidgetDefinition;
        /// <summary>
        /// While this is true and _ProcessingAbortMethods is false, these calls return without
        /// effect: AddMethodPage, AddPageAfter, AddPageBefore, SetActionButtonState, the Next
        /// callback and Back navigation.
        /// </summary>
        private bool _IsMethodCancelled;
        /// <summary>
        /// Set by ProcessAbortMethod so that abort pages can still be added and shown after cancel.
        /// Reset when the last abort method finishes with a true result.
        /// </summary>
        private bool _ProcessingAbortMethods;
        /// <summary>
        /// Instance created by reflection from AbortMethodType. It is kept so Dispose can dispose
        /// it.
        /// </summary>
        private object _AbortMethod;
        #endregion

        /// <summary>
        /// Write-only. It toggles only the page area, not the buttons.
        /// </summary>
        public bool IsWidgetEnabled
        {
            set { WidgetPlaceHolder.IsEnabled = value; }
        }

        /// <summary>
        /// Size caps and empty abort state only. Device and Definition are not touched until
        /// Initialize.
        /// </summary>
        public MethodWidget()
        {
            InitializeComponent();
            this.MaxWidth = 650;
            this.MaxHeight = 450;
            _IsMethodCancelled = _ProcessingAbortMethods = false;
            _AbortMethodCollection = new Dictionary<string, bool>();
        }

        #region Methods

        /// <summary>
        /// With no Device there is nothing to bind, so null is returned instead of a controller.
        /// </summary>
        protected override IWidgetController CreateDeviceWidget()
        {
            if (Device == null)
                return null;
            return new MethodWidgetController(Device, Device.Logger);
        }

        /// <summary>
        /// If Device, its ResourceProvider or Definition is missing, this logs and returns before
        /// setting _MethodWidgetDefinition, so a later Launch logs and does nothing. The same
        /// happens if Definition is not a MethodWidgetDefinition, because the cast then yields
        /// null. Dispose removes the LanguageChanged subscription added here.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (Device == null || Device.ResourceProvider == null || Definition == null)
            {
                Logger.Error("MethoWidget::Initialize:Failed to initialize. Device or Definition is Null", LogType.FileAndServer);
                return;
            }
            ApplyLabel();
            Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnLanguageChanged);
            _MethodWidgetDefinition = Definition as MethodWidgetDefinition;
        }

        /// <summary>
        /// Button captions come from resource keys and are reapplied on each language change, so
        /// they follow the current culture.
        /// </summary>
        private void ApplyLabel()
        {
            btnBack.Content = Device.ResourceProvider.GetString("res_Back");
            btnCancel.Content = Device.ResourceProvider.GetString("res_Cancel");
            btnNext.Content = Device.ResourceProvider.GetString("res_Next");
            btnFinish.Content = Device.ResourceProvider.GetString("res_Finish");
        }

        private void OnLanguageChanged(string culture)
        {
            ApplyLabel();
        }

        /// <summary>
        /// Starts the wizard from DefaultMethodPage. For example, if the default page "Start" is a
        /// condition page, its page object picks the real first page asynchronously. Otherwise
        /// "Start" and its neighbours are built and shown at once.
        /// </summary>
        public void Launch()
        {
            if (_MethodWidgetDefinition == null || string.IsNullOrEmpty(_MethodWidgetDefinition.DefaultMethodPage))
            {
                Logger.Error("MethodWidget::Launch:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.FileAndServer);
                return;
            }
            MethodPageDefinition methodPageDefinition = GetPageDefinition(_MethodWidgetDefinition.DefaultMethodPage);
            if (methodPageDefinition == null || Device == null || Device.TypeLoader == null)
            {
                Logger.Error(string.Format("MethodWidget::Launch:Failed to Load Method page. Method page definition or device is Null"), LogType.FileAndServer);
                return;
            }
            if (methodPageDefinition.IsConditionPage)
            {
                InvokeConditionPage(methodPageDefinition);
                return;
            }
            InvokeNonConditionPage(methodPageDefinition);
        }

        /// <summary>
        /// The page type is created by reflection with the device logger as its only constructor
        /// argument, then given the Controller. The default page is shown first while GetFlow runs.
        /// Its callback value, converted with ToString, names the page that replaces the default
        /// page.
        /// </summary>
        private void InvokeConditionPage(MethodPageDefinition pageDefinition)
        {
            IMethodPage methodPage = null;
            if (_MethodWidgetDefinition == null)
            {
                Logger.Error("MethodWidget::InvokeConditionPage:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.FileAndServer);
                return;
            }
            string methodName = _MethodWidgetDefinition.DefaultMethodPage;
            var pageType = Device.TypeLoader.LoadType(pageDefinition.Type);
            if (pageType == null)
            {
                Logger.Error(string.Format("MethodWidget::InvokeConditionPage:Failed to Load Method page for {0}. Unable to load the page type {1}", methodName, pageDefinition.Type), LogType.FileAndServer);
                return;
            }
            try
            {
                methodPage = Activator.CreateInstance(pageType, new object[] { Device.Logger }) as IMethodPage;
            }
            catch (Exception ex)
            {
                // methodPage is still null inside this catch, so the logged type name is empty.
                Logger.Exception(string.Format("MethodWidget::InvokeConditionPage:Failed to create Page Type instance for the type {0}", methodPage), ex);
                return;
            }
            if (methodPage == null)
            {
                Logger.Error(string.Format("MethodWidget::InvokeConditionPage:Failed to create Page Type instance for the type {0}", methodPage), LogType.FileAndServer);
                return;
            }
            methodPage.Controller = Controller;

            BuildMethodPageLayout(methodName);
            // InActive disables Next, and CancelLoading then also disables Cancel. The user cannot
            // move until GetFlow answers.
            SetActionButtonState(MethodPageButtonState.InActive);
            SetActionButtonState(MethodPageButtonState.CancelLoading);
            // The callback may run on another thread, so the list and the controls are only
            // changed through the Dispatcher.
            methodPage.GetFlow(delegate(object callbackPage)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // RemovePage drops the placeholder page without disposing it while it is
                    // current. BuildMethodPageLayout then adds the returned page and loads the
                    // list's first node. That node is the returned page's PreviousPage when it
                    // defines one.
                    RemovePage(methodName);
                    BuildMethodPageLayout(callbackPage.ToString());
                }));
            });
        }

        /// <summary>
        /// If the page type cannot be loaded, the layout is still built, which covers pages that
        /// have no code type. If the type loads but cannot be instantiated, nothing is shown.
        /// </summary>
        private void InvokeNonConditionPage(MethodPageDefinition pageDefinition)
        {
            IMethodPage methodPage = null;
            if (_MethodWidgetDefinition == null)
            {
                Logger.Error("MethodWidget::InvokeNonConditionPage:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.FileAndServer);
                return;
            }
            string methodName = _MethodWidgetDefinition.DefaultMethodPage;
            var pageType = Device.TypeLoader.LoadType(pageDefinition.Type);
            if (pageType == null)
            {
                BuildMethodPageLayout(methodName);
                return;
            }
            try
            {
                // This instance is not stored in any node. Load later creates its own page object
                // for the node from the same type.
                methodPage = Activator.CreateInstance(pageType, new object[] { Device.Logger }) as IMethodPage;
            }
            catch (Exception ex)
            {
                Logger.Exception(string.Format("MethodWidget::InvokeNonConditionPage:Failed to create Page Type instance for the type {0}", methodPage), ex);
                return;
            }
            if (methodPage == null)
            {
                Logger.Error(string.Format("MethodWidget::InvokeNonConditionPage:Failed to create Page Type instance for the type {0}", methodPage), LogType.FileAndServer);
                return;
            }
            methodPage.Controller = Controller;
            BuildMethodPageLayout(methodName);
        }

        /// <summary>
        /// Expects the first child of Definition to be a MethodPagesDefinition and looks pageName
        /// up in it. Returns null in three cases: when there are no children (without logging),
        /// when that child has another type, and when the name does not resolve to a
        /// MethodPageDefinition.
        /// </summary>
        private MethodPageDefinition GetPageDefinition(string pageName)
        {
            MethodPageDefinition methodPath = null;
            IConfigurationElement methodPathsDefinition = Definition.Children.FirstOrDefault();
            if (methodPathsDefinition == null)
                return methodPath;
            if (!(methodPathsDefinition is MethodPagesDefinition))
            {
                Logger.Error(string.Format("MethodWidget::GetPageDefinition:Failed to Get Method page definition for {0}. Children is not a MethodPagesDefintion", pageName), LogType.FileAndServer);
                return methodPath;
            }
            MethodPagesDefinition pathsDefinition = methodPathsDefinition as MethodPagesDefinition;
            if (pathsDefinition == null)
            {
                Logger.Error(string.Format("MethodWidget::GetPageDefinition:Failed to Get Method page definition for {0}. Unable to type cast ConfigurationElement to MethodPagesDefintion", pageName), LogType.FileAndServer);
                return methodPath;
            }
            methodPath = pathsDefinition.GetElement(pageName) as MethodPageDefinition;
            if (methodPath == null)
            {
                Logger.Error(string.Format("MethodWidget::GetPageDefinition:Failed to typecast methodPaths path name as MethodPath definition for {0}. Method path definition is Null", pageName), LogType.FileAndServer);
                return methodPath;
            }
            return methodPath;
        }

        /// <summary>
        /// Adds the page with its neighbours, switches the buttons to Active, initializes the
        /// controller, then shows the list's first node. That node is not necessarily methodPage:
        /// AddMethodPage puts a PreviousPage in front of it.
        /// </summary>
        private void BuildMethodPageLayout(string methodPage)
        {
            AddMethodPage(methodPage);
            SetActionButtonState(MethodPageButtonState.Active);
            if (Controller != null)
                Controller.Initialize();
            if (_PageList.Count > 0)
                Load(_PageList.First);
        }

        /// <summary>
        /// A node needs both a layout in View and a page definition in the configuration under the
        /// same name, or null is returned. View and Page stay unset until Load fills them.
        /// </summary>
        private PageNode CreatePageNode(string pageName)
        {
            PageNode pageNode = null;
            MethodPageLayoutDefinition pageLayoutDefinition = _MethodWidgetDefinition.View.GetElement(pageName) as MethodPageLayoutDefinition;
            if (pageLayoutDefinition == null)
            {
                Logger.Error(string.Format("MethodWidget::CreatePageNode:Failed to create page node for {0}. Method page layout definition is null", pageName), LogType.FileAndServer);
                return pageNode;
            }
            MethodPageDefinition pageDefinition = GetPageDefinition(pageName);
            if (pageDefinition == null)
            {
                Logger.Error(string.Format("MethodWidget::CreatePageNode:Failed to create page node for {0}. Method page definition is null", pageName), LogType.FileAndServer);
                return pageNode;
            }
            return new PageNode
            {
                PageLayoutDefinition = pageLayoutDefinition,
                PageDefinition = pageDefinition
            };
        }

        /// <summary>
        /// Removes the node by value. The current page's node is taken out of the list but not
        /// disposed, because its view is still the placeholder's content.
        /// </summary>
        public void RemovePage(string pageName)
        {
            PageNode pageNode = GetPageNode(pageName);
            if (pageNode == null)
            {
                Logger.Error(string.Format("MethodWidget::RemovePage:Failed to remove page node for {0}. Page Node is null", pageName), LogType.FileAndServer);
                return;
            }
            // _CurrentPage is read here without a null check, so this assumes some page has
            // already been loaded.
            if (pageNode != _CurrentPage.Value)
            {
                pageNode.Dispose();
            }
            _PageList.Remove(pageNode);
        }

        /// <summary>
        /// Iterates a copy because the list is changed in the loop. The current page is kept and
        /// not disposed. For example, [A, B(current), C] becomes [B]. The controller's control
        /// dictionary is then cleared.
        /// </summary>
        public void RemoveAllPages()
        {
            if (_PageList != null)
                _PageList.ToList().ForEach(page =>
                {
                    if (page != null && page != _CurrentPage.Value)
                    {
                        page.Dispose();
                        _PageList.Remove(page);
                    }
                });
            if (Controller != null)
                Controller.ClearControlDictionary();
        }

        /// <summary>
        /// Linear scan that returns the first node whose layout name equals pageName, or null when
        /// there is no match or the list is empty.
        /// </summary>
        private LinkedListNode<PageNode> GetNode(string pageName)
        {
            LinkedListNode<PageNode> pageNode = _PageList.First;
            while (pageNode != null)
            {
                if (pageNode.Value.PageLayoutDefinition.Name == pageName)
                    break;
                pageNode = pageNode.Next;
            }
            return pageNode;
        }

        /// <summary>
        /// Same lookup as GetNode but returns the PageNode itself, and logs when the name is
        /// absent.
        /// </summary>
        public PageNode GetPageNode(string pageName)
        {
            PageNode pageNode = null;
            LinkedListNode<PageNode> node = GetNode(pageName);
            if (node == null)
            {
                Logger.Error(string.Format("MethodWidget :: GetPageNode : Failed to get node for {0}. Node is null", pageName), LogType.FileAndServer);
                return pageNode;
            }
            pageNode = node.Value;
            return pageNode;
        }

        /// <summary>
        /// For page B with PreviousPage A and NextPage C, an empty list becomes [B], then [A, B],
        /// then [A, B, C]. A name already in the list is replaced by a fresh, unloaded node at the
        /// new position. Load will therefore build that page's view and page object again.
        /// </summary>
        public void AddMethodPage(string pageName)
        {
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;
            MethodPageDefinition methodPageDefinition = GetPageDefinition(pageName);
            if (methodPageDefinition == null)
            {
                Logger.Error(string.Format("MethodWidget :: AddMethodPage : Failed to get method page for {0}. Method page definition is Null", pageName), LogType.FileAndServer);
                return;
            }
            // Uses the definition's own Name, which is also the key CreatePageNode looks up in
            // View.
            AddLast(methodPageDefinition.Name);
            if (!string.IsNullOrEmpty(methodPageDefinition.PreviousPage))
                AddFirst(methodPageDefinition.PreviousPage);
            if (!string.IsNullOrEmpty(methodPageDefinition.NextPage))
                AddLast(methodPageDefinition.NextPage);
        }

        /// <summary>
        /// Puts a fresh node for pageName at the front and switches the buttons to Active.
        /// </summary>
        public void AddFirst(string pageName)
        {
            PageNode page = CreatePageNode(pageName);
            if (page == null)
            {
                Logger.Error(string.Format("MethodWidget::AddFirst:Failed to create page node for {0}. Page Node is null", pageName), LogType.FileAndServer);
                return;
            }
            // Any existing node with this name is removed, so the name stays unique. Its view and
            // page object are dropped without being disposed.
            PageNode pageExists = _PageList.Where(node => node.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            if (pageExists != null)
                _PageList.Remove(pageExists);
            _PageList.AddFirst(page);
            SetActionButtonState(MethodPageButtonState.Active);
        }

        /// <summary>
        /// Puts a fresh node for pageName at the end, after removing any node with the same name.
        /// </summary>
        public void AddLast(string pageName)
        {
            PageNode pageNode = CreatePageNode(pageName);
            if (pageNode == null)
            {
                Logger.Error(string.Format("MethodWidget::AddLast:Failed to create page node for {0}. Page Node is null", pageName), LogType.FileAndServer);
                return;
            }
            PageNode pageExists = _PageList.Where(node => node.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            if (pageExists != null)
                _PageList.Remove(pageExists);
            _PageList.AddLast(pageNode);
        }

        /// <summary>
        /// Places the PageNode already listed under pageName after the current node, without
        /// removing its existing entry. GetNode returns null for an unknown name, so .Value assumes
        /// the page is listed.
        /// </summary>
        public void AddAfter(string pageName)
        {
            PageNode afterPage = GetNode(pageName).Value;
            if (_CurrentPage != null && afterPage != null)
                _PageList.AddAfter(_CurrentPage, afterPage);
        }

        /// <summary>
        /// Inserts a page after the node named afterPage and fills in its missing neighbours. If
        /// the page is already listed, it stays where it is and only its neighbours are added. For
        /// example, if current page E is followed by Err, whose NextPage "Done" is not listed, the
        /// result is [..., E, Err, Done].
        /// </summary>
        public void AddPageAfter(string afterPage, string pageName)
        {
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;
            LinkedListNode<PageNode> position = GetNode(afterPage);
            if (position == null)
            {
                Logger.Error(string.Format("MethodWidget :: AddPageAfter : Failed to get node after {0} for page {1}. position is null", afterPage, pageName), LogType.FileAndServer);
                return;
            }
            PageNode pageNode = CreatePageNode(pageName);
            if (pageNode == null)
            {
                Logger.Error(string.Format("MethodWidget :: AddPageAfter : Failed to create page node after {0} for page {1}. position is null", afterPage, pageName), LogType.FileAndServer);
                return;
            }
            // The fresh node created above is discarded when a page with this name already exists.
            PageNode isPageExist = _PageList.Where(node => node.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            if (isPageExist != null)
            {
                AddNextPreviousPage(isPageExist);
                return;
            }
            _PageList.AddAfter(position, pageNode);
            AddNextPreviousPage(pageNode);
        }

        /// <summary>
        /// Places the PageNode already listed under pageName before the current node, without
        /// removing its existing entry.
        /// </summary>
        public void AddBefore(string pageName)
        {
            PageNode beforePage = GetPageNode(pageName);
            if (_CurrentPage != null && beforePage != null)
                _PageList.AddBefore(_CurrentPage, beforePage);
        }

        /// <summary>
        /// Unlike AddPageAfter, this checks for no duplicate, adds no neighbours and logs nothing
        /// on failure.
        /// </summary>
        public void AddPageBefore(string beforePage, string pageName)
        {
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;
            LinkedListNode<PageNode> position = GetNode(beforePage);
            if (position != null)
            {
                PageNode pageNode = CreatePageNode(pageName);
                if (pageNode != null)
                    _PageList.AddBefore(position, pageNode);
            }
        }

        /// <summary>
        /// Finds the page's node by PageDefinition.Name. GetNode matches on the layout name, so
        /// both names must agree. A missing NextPage is inserted right after the node and a missing
        /// PreviousPage right before it. Neighbours already somewhere in the list stay where they
        /// are. If the next page fails, the previous page is not attempted.
        /// </summary>
        private void AddNextPreviousPage(PageNode pageNode)
        {
            LinkedListNode<PageNode> position = GetNode(pageNode.PageDefinition.Name);
            if (position == null)
            {
                Logger.Error(string.Format("MethodWidget::AddNextPreviousPage:Failed to get node for page {0}. position is null", pageNode.PageDefinition.Name), LogType.FileAndServer);
                return;
            }
            if (!string.IsNullOrEmpty(pageNode.PageDefinition.NextPage) && GetNode(pageNode.PageDefinition.NextPage) == null)
            {
                PageNode nextPageNode = CreatePageNode(pageNode.PageDefinition.NextPage);
                if (nextPageNode == null)
                {
                    Logger.Error(string.Format("MethodWidget::AddNextPreviousPage:Failed to create nextpage node {0}. Unable to add nextpage to the PageList", pageNode.PageDefinition.NextPage), LogType.FileAndServer);
                    return;
                }
                _PageList.AddAfter(position, nextPageNode);
            }
            if (!string.IsNullOrEmpty(pageNode.PageDefinition.PreviousPage) && GetNode(pageNode.PageDefinition.PreviousPage) == null)
            {
                PageNode previousPageNode = CreatePageNode(pageNode.PageDefinition.PreviousPage);
                if (previousPageNode == null)
                {
                    Logger.Error(string.Format("MethodWidget::AddNextPreviousPage:Failed to create nextpage node {0}. Unable to add previous page to the PageList", pageNode.PageDefinition.PreviousPage), LogType.FileAndServer);
                    return;
                }
                _PageList.AddBefore(position, previousPageNode);
            }
        }

        /// <summary>
        /// Shows a node. The outgoing page gets Leave. On a first visit the view and page object
        /// are built and Enter is called; on later visits the existing ones get ReEnter. For
        /// example, Next from A to a new B calls A.Leave, builds B and calls B.Enter. Going back
        /// calls B.Leave and A.ReEnter, reusing A's view.
        /// </summary>
        private void Load(LinkedListNode<PageNode> pageNode)
        {
            if (pageNode == null)
            {
                Logger.Error("MethodWidget :: Load : Failed to load new page. Newpage is null", LogType.FileAndServer);
                return;
            }
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                // Leave runs before _CurrentPage moves. The outgoing page is therefore notified
                // even if the incoming page fails below.
                _CurrentPage.Value.Page.Leave();
            }
            // _CurrentPage moves before the new page is created. If creation fails, it points at a
            // node whose view was never placed in WidgetPlaceHolder.
            _CurrentPage = pageNode;
            if (pageNode == null || pageNode.Value == null)
            {
                Logger.Error(string.Format("MethodWidget::Load:Unable to load the page node, pagenode or PageNode value is null"), LogType.FileAndServer);
                return;
            }
            // Views and page objects are built only here, and only once per node. Building needs
            // Device.ControlFactory and the Controller.
            if (pageNode.Value.Page == null && Device != null && Device.ControlFactory != null && Controller != null)
            {
                // The view is built by the control factory from the layout definition and bound to
                // the shared Controller.
                pageNode.Value.View = Device.ControlFactory.CreateControl(Controller, pageNode.Value.PageLayoutDefinition) as UIElement;
                if (!string.IsNullOrEmpty(pageNode.Value.PageDefinition.Type))
                {
                    //Load the page instance
                    var pageType = Device.TypeLoader.LoadType(pageNode.Value.PageDefinition.Type);
                    try
                    {
                        // A null pageType makes CreateInstance throw ArgumentNullException. That
                        // is caught below, logged, and returns before the placeholder changes.
                        pageNode.Value.Page = Activator.CreateInstance(pageType, new object[] { Device.Logger }) as IMethodPage;
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(string.Format("MethodWidget::Load: Failed to create Page Type instance for the type {0}", pageType), ex);
                        return;
                    }
                    if (pageNode.Value.Page == null)
                    {
                        Logger.Error(string.Format("MethodWidget::Load: Failed to create Page Type instance for the type {0}", pageType), LogType.FileAndServer);
                        return;
                    }
                }
                else
                {
                    // A page with no Type in its definition gets a plain MethodPage.
                    pageNode.Value.Page = new MethodPage(Device.Logger);
                }
                // The page receives the wizard, the Controller and the layout definition (not the
                // MethodPageDefinition) before Enter, so Enter can use them.
                pageNode.Value.Page.Wizard = this;
                pageNode.Value.Page.Controller = Controller;
                pageNode.Value.Page.PageDefinition = pageNode.Value.PageLayoutDefinition;
                pageNode.Value.Page.Enter();
            }
            else
            {
                pageNode.Value.Page.ReEnter();
            }
            // A page marked IsLast switches the buttons to Finish. This goes through
            // SetActionButtonState, so it has no effect while cancelled outside abort processing.
            if (pageNode.Value.PageDefinition.IsLast)
            {
                SetActionButtonState(MethodPageButtonState.Finish);
            }
            // The view becomes visible only after the page object exists and has been entered.
            WidgetPlaceHolder.Content = pageNode.Value.View;
        }

        /// <summary>
        /// Loads the first node whose definition is IsLast. If no listed page is marked last,
        /// nothing changes.
        /// </summary>
        private void LoadLastPage()
        {
            PageNode lastPage = _PageList.Where(p => p.PageDefinition.IsLast).FirstOrDefault();
            if (lastPage != null)
            {
                _MethodCompletePage = _PageList.Find(lastPage);
                Load(_MethodCompletePage);
            }
        }

        /// <summary>
        /// Ignored after cancel unless abort methods are running. Off the UI thread, the call is
        /// queued to the Dispatcher and repeated there, so callers return before the buttons
        /// change.
        /// </summary>
        public void SetActionButtonState(MethodPageButtonState state)
        {
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetActionButtonState(state);
                }));
                return;
            }
            switch (state)
            {
                // Back is visible and enabled only in the useractive state. Active and InActive
                // differ only in whether Next is enabled.
                case MethodPageButtonState.Active:
                    btnBack.Visibility = btnFinish.Visibility = Visibility.Collapsed;
                    btnNext.Visibility = btnCancel.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = true;
                    btnCancel.IsEnabled = true;
                    break;
                case MethodPageButtonState.InActive:
                    btnBack.Visibility = btnFinish.Visibility = Visibility.Collapsed;
                    btnNext.Visibility = btnCancel.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = false;
                    btnCancel.IsEnabled = true;
                    break;
                case MethodPageButtonState.useractive:
                    btnBack.IsEnabled = true;
                    btnBack.Visibility = btnNext.Visibility = btnCancel.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = true;
                    btnFinish.Visibility = Visibility.Collapsed;
                    btnCancel.IsEnabled = true;
                    break;
                // Finish disables Cancel. The user can then only finish the method.
                case MethodPageButtonState.Finish:
                    btnBack.Visibility = btnNext.Visibility = Visibility.Collapsed;
                    btnFinish.Visibility = btnCancel.Visibility = Visibility.Visible;
                    btnFinish.IsEnabled = true;
                    btnCancel.IsEnabled = false;
                    break;
                // Only disables Cancel and leaves the other buttons as they were. It is used while
                // the flow is resolved and after Cancel is pressed.
                case MethodPageButtonState.CancelLoading:
                    btnCancel.IsEnabled = false;
                    break;
                // Shows Finish and Cancel but disables both, so the buttons can no longer be used.
                case MethodPageButtonState.Completed:
                    btnBack.Visibility = btnNext.Visibility = Visibility.Collapsed;
                    btnFinish.Visibility = btnCancel.Visibility = Visibility.Visible;
                    btnFinish.IsEnabled = btnCancel.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Chooses between the abort page and the error page after a read. A null response, or one
        /// with no bad or warning result, leads to LoadAbortPage. Otherwise the first bad or
        /// warning result with non-empty error text supplies the message. For example, [Good,
        /// Bad("err_x")] gives GetString("err_x"), and that text is shown unless customErrorMsg is
        /// non-empty.
        /// </summary>
        public void LoadAbortOrErrorPageAfterReadFail(DpiList<ReadResult> readResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback)
        {
            if (readResponse == null)
            {
                Logger.Error("MethodWidget :: LoadErrorWarningPage : read response is null", LogType.FileAndServer);
                LoadAbortPage(resultCallback, abortPage);
                return;
            }
            if (readResponse.Find(result => result.IsStatusBad() || result.IsStatusWarning()) == null)
            {
                LoadAbortPage(resultCallback, abortPage);
                return;
            }
            string errorText = string.Empty;
            foreach (ReadResult response in readResponse)
            {
                // Results with no diagnostic text are skipped. If none of the bad results has
                // text, errorText stays empty.
                if (response == null || response.DiagnosticInfo == null || response.DiagnosticInfo.ErrorText == null)
                {
                    Logger.Debug("MethodWidget::LoadErrorWarningPage:Item result is null.", LogType.FileAndServer); continue;
                }
                if (string.IsNullOrEmpty(response.DiagnosticInfo.ErrorText.Text))
                {
                    Logger.Debug(string.Format("MethodWidget :: LoadErrorWarningPage : {0} status message is empty.", response.Name), LogType.FileAndServer); continue;
                }
                if (response.IsStatusBad() || response.IsStatusWarning())
                {
                    if (Device == null || Device.ResourceProvider == null)
                    {
                        errorText = response.DiagnosticInfo.ErrorText.Text;
                        Logger.Debug("MethodWidget :: LoadErrorWarningPage : Device or ResourceProvided is null.", LogType.FileAndServer);
                        break;
                    }
                    // The device's error text is used as a resource key, so the shown message is
                    // localized.
                    errorText = Device.ResourceProvider.GetString(response.DiagnosticInfo.ErrorText.Text);
                    break;
                }
            }
            // The error page goes right after the current node before resultCallback runs. A
            // callback that advances to the next node therefore lands on it.
            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();
            // The "ErrorMessage" label is looked up only after resultCallback has run.
            IControl deviceError = Controller.GetControl("ErrorMessage");
            if (deviceError != null)
            {
                StaticTextBlock deviceErrorText = deviceError as StaticTextBlock;
                // A non-empty customErrorMsg takes precedence over the text taken from the
                // results.
                if (deviceErrorText != null && string.IsNullOrEmpty(customErrorMsg))
                {
                    deviceErrorText.SetLabelText(errorText);
                    return;
                }
                deviceErrorText.SetLabelText(customErrorMsg);
                return;
            }
            Logger.Debug("MethodWidget :: LoadAbortOrErrorPageAfterReadFail : failed to load control.", LogType.FileAndServer);
        }

        /// <summary>
        /// Same decision as the read variant, applied to write results: no failing result leads to
        /// the abort page; otherwise the error page is shown with the first failing result's
        /// localized text or customErrorMsg.
        /// </summary>
        public void LoadAbortOrErrorPageAfterWriteFail(DpiList<WriteResult> writeResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback)
        {
            if (writeResponse == null)
            {
                Logger.Error("MethodWidget :: LoadErrorWarningPage : read response is null", LogType.FileAndServer);
                LoadAbortPage(resultCallback, abortPage);
                return;
            }
            if (writeResponse.Find(result => result.IsStatusBad() || result.IsStatusWarning()) == null)
            {
                LoadAbortPage(resultCallback, abortPage);
                return;
            }
            string errorText = string.Empty;
            foreach (WriteResult response in writeResponse)
            {
                if (response == null || response.DiagnosticInfo == null || response.DiagnosticInfo.ErrorText == null)
                {
                    Logger.Debug("MethodWidget :: LoadErrorWarningPage : Item result is null.", LogType.FileAndServer); continue;
                }
                if (string.IsNullOrEmpty(response.DiagnosticInfo.ErrorText.Text))
                {
                    Logger.Debug(string.Format("MethodWidget :: LoadErrorWarningPage : {0} status message is empty.", response.Name), LogType.FileAndServer); continue;
                }
                if (response.IsStatusBad() || response.IsStatusWarning())
                {
                    if (Device == null || Device.ResourceProvider == null)
                    {
                        errorText = response.DiagnosticInfo.ErrorText.Text;
                        Logger.Debug("MethodWidget :: LoadErrorWarningPage : Device or ResourceProvided is null.", LogType.FileAndServer);
                        break;
                    }
                    errorText = Device.ResourceProvider.GetString(response.DiagnosticInfo.ErrorText.Text);
                    break;
                }
            }
            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();
            IControl deviceError = Controller.GetControl("ErrorMessage");
            if (deviceError != null)
            {
                StaticTextBlock deviceErrorText = deviceError as StaticTextBlock;
                if (deviceErrorText != null && string.IsNullOrEmpty(customErrorMsg))
                {
                    deviceErrorText.SetLabelText(errorText);
                    return;
                }
                deviceErrorText.SetLabelText(customErrorMsg);
                return;
            }
            Logger.Debug("MethodWidget :: LoadAbortOrErrorPageAfterWriteFail : failed to load control.", LogType.FileAndServer);
        }

        /// <summary>
        /// Shows the error page after the current node without inspecting any results. An empty
        /// errorMsg leaves the label's existing text.
        /// </summary>
        public void LoadErrorPage(string errorMsg, string errorPage, LoadNextCallback resultCallback)
        {
            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();
            IControl deviceError = Controller.GetControl("ErrorMessage");
            if (deviceError != null)
            {
                StaticTextBlock deviceErrorText = deviceError as StaticTextBlock;
                if (deviceErrorText != null && !string.IsNullOrEmpty(errorMsg))
                {
                    deviceErrorText.SetLabelText(errorMsg);
                }
            }
            else
            {
                Logger.Debug("MethodWidget :: LoadErrorPage : failed to load control.", LogType.FileAndServer);
            }

        }

        /// <summary>
        /// Changes Next, Back and the page area but not Cancel or Finish. Off the UI thread, the
        /// change is queued to the Dispatcher.
        /// </summary>
        public override void SetEnableState(bool state)
        {
            if (this.Dispatcher.CheckAccess())
                btnNext.IsEnabled = btnBack.IsEnabled = WidgetPlaceHolder.IsEnabled = state;
            else
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SetEnableState(state);
                }));
        }

        /// <summary>
        /// Keeps only the current page, then appends the abort page and its neighbours. For
        /// example, [A, B(current), C] with abort page X becomes [B, X], so a callback that moves
        /// to the next node loads X. While cancelled outside abort processing, AddMethodPage adds
        /// nothing but resultCallback still runs.
        /// </summary>
        public void LoadAbortPage(LoadNextCallback resultCallback, string abortPage)
        {
            RemoveAllPages();
            AddMethodPage(abortPage);
            resultCallback();
        }
        #endregion

        #region ButtonActions

        /// <summary>
        /// Next is disabled until the page calls LoadNextCallbackHandler back from OnNext. The page
        /// object therefore decides whether and when the wizard advances.
        /// </summary>
        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                btnNext.IsEnabled = false;
                if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                    _CurrentPage.Value.Page.OnNext(LoadNextCallbackHandler);
            }));
        }

        /// <summary>
        /// Re-enables Next, then advances on the UI thread and waits for that work to finish. If
        /// the current node has a Next, it is loaded. Otherwise the page's NextPage is added and
        /// loaded. Next is re-enabled even when cancel blocks the move.
        /// </summary>
        public void LoadNextCallbackHandler()
        {
            btnNext.IsEnabled = true;
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;
            DispatcherOperation dispatcherOperation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                 new Action(() =>
               {
                   if (_CurrentPage != null && _CurrentPage.Next != null)
                   {
                       Load(_CurrentPage.Next);
                       return;
                   }
                   if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.PageDefinition != null && !string.IsNullOrEmpty(_CurrentPage.Value.PageDefinition.NextPage))
                   {
                       // The current node had no Next, so AddLast puts NextPage directly after it,
                       // and _CurrentPage.Next is that page.
                       AddMethodPage(_CurrentPage.Value.PageDefinition.NextPage);
                       Load(_CurrentPage.Next);
                       return;
                   }
                   Logger.Error("MethodWidget::LoadNextCallbackHandler: NextPage is not defined or PageList doesn't have NextPage", LogType.FileAndServer);
               }));
            if (dispatcherOperation != null)
                dispatcherOperation.Wait();
        }

        /// <summary>
        /// Runs on the UI thread. The page gets OnBack first. Its PreviousPage is then added if
        /// defined, and the preceding node is loaded unless cancel blocks it. The list is updated
        /// even when the load is then blocked.
        /// </summary>
        private void BackClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                _CurrentPage.Value.Page.OnBack();
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.PageDefinition != null && !string.IsNullOrEmpty(_CurrentPage.Value.PageDefinition.PreviousPage))
            {
                AddMethodPage(_CurrentPage.Value.PageDefinition.PreviousPage);
            }
            if (_CurrentPage == null || _CurrentPage.Previous == null)
            {
                Logger.Error("MethodWidget::BackClick: Previous is not defined or PageList doesn't have Previous", LogType.FileAndServer);
                return;
            }
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;
            Load(_CurrentPage.Previous);
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so an unsubscribe in between
        /// cannot cause a null call. Subscribers receive the current page object.
        /// </summary>
        private void FinishClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                _CurrentPage.Value.Page.OnFinish();

            var finishMethodClicked = _FinishMethodClicked;
            if (finishMethodClicked != null)
                finishMethodClicked(this, _CurrentPage.Value.Page);
        }

        /// <summary>
        /// Disables navigation and Cancel, cancels the controller's pending requests, and lets the
        /// page finish its OnCancel work before LoadCancelCallbackHandler runs. With no current
        /// page, nothing further happens and the buttons stay disabled.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            SetEnableState(false);
            SetActionButtonState(MethodPageButtonState.CancelLoading);
            if (Controller != null)
                Controller.CancelRequests();
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                _CurrentPage.Value.Page.OnCancel(LoadCancelCallbackHandler);
        }

        /// <summary>
        /// Runs on the UI thread and waits for that work to finish. If abort methods are
        /// registered, they run first and the cancel page follows the last one. Otherwise the
        /// cancel page is inserted after the current node and the IsLast page is loaded.
        /// </summary>
        public void LoadCancelCallbackHandler()
        {
            DispatcherOperation dispatcherOperation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    if (_AbortMethodCollection.Count > 0)
                    {
                        // The cancelled flag is set before processing starts. ProcessAbortMethod
                        // then sets _ProcessingAbortMethods, which keeps page insertion working.
                        _IsMethodCancelled = true;
                        ProcessAbortMethods((result) => { return; });
                        return;
                    }
                    MethodPageDefinition cancelPage = GetCancelPageDefinition();
                    if (cancelPage == null)
                    {
                        Logger.Error("MethodWidget::LoadCancelCallback:Failed to get cancel page definition from definition, it is not defined for method", LogType.FileAndServer);
                        return;
                    }
                    AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, cancelPage.Name);
                    LoadLastPage();
                    // The flag is set only after LoadLastPage, so the Finish button state applied
                    // by Load still takes effect. Everything after that is blocked.
                    _IsMethodCancelled = true;
                }));
            if (dispatcherOperation != null)
                dispatcherOperation.Wait();
        }

        /// <summary>
        /// Same lookup path as GetPageDefinition, but it takes the first MethodPageDefinition child
        /// flagged IsCancelPage instead of matching a name.
        /// </summary>
        private MethodPageDefinition GetCancelPageDefinition()
        {
            MethodPageDefinition cancelPage = null;
            IConfigurationElement methodPathsDefinition = Definition.Children.FirstOrDefault();
            if (methodPathsDefinition == null)
                return cancelPage;
            if (!(methodPathsDefinition is MethodPagesDefinition))
            {
                Logger.Error("MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. Children is not a MethodPagesDefintion", LogType.FileAndServer);
                return cancelPage;
            }
            MethodPagesDefinition pathsDefinition = methodPathsDefinition as MethodPagesDefinition;
            if (pathsDefinition == null)
            {
                Logger.Error("MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. Unable to type cast ConfigurationElement to MethodPagesDefintion", LogType.FileAndServer);
                return cancelPage;
            }
            cancelPage = pathsDefinition.Children.Where(child => (child is MethodPageDefinition) ? (child as MethodPageDefinition).IsCancelPage : false).FirstOrDefault() as MethodPageDefinition;
            if (cancelPage == null)
            {
                Logger.Error("MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. CancelPage is not defined for the method", LogType.FileAndServer);
                return cancelPage;
            }
            return cancelPage;
        }
        #endregion

        #region AbortMethods
        /// <summary>
        /// Adds the method, or overwrites the hasGUI value of an existing name, so the last
        /// registration wins.
        /// </summary>
        public void AddAbortMethod(string name, bool hasGUI)
        {
            if (_AbortMethodCollection.ContainsKey(name))
            {
                _AbortMethodCollection[name] = hasGUI;
                return;
            }
            _AbortMethodCollection.Add(name, hasGUI);
        }

        public void RemoveAbortMethod(string name)
        {
            if (_AbortMethodCollection.ContainsKey(name))
                _AbortMethodCollection.Remove(name);
        }

        /// <summary>
        /// Returns the live dictionary, so callers' changes affect which abort methods run.
        /// </summary>
        public Dictionary<string, bool> GetAbortMethodList()
        {
            return _AbortMethodCollection;
        }

        /// <summary>
        /// Runs whichever name the dictionary enumerates first and removes it when done. A true
        /// result with entries left starts the next one. A true result on the last entry clears
        /// both flags and shows the cancel page. A false result, from a GUI abort page, stops the
        /// chain with the flags still set. For example, {"A": false, "B": true} runs A on a worker
        /// thread and then shows B's page.
        /// </summary>
        public void ProcessAbortMethods(AbortMethodCallback callback)
        {
            if (_AbortMethodCollection != null && _AbortMethodCollection.Count > 0)
            {
                string methodName = _AbortMethodCollection.Keys.First();
                bool hasGUI = _AbortMethodCollection[methodName];
                ProcessAbortMethod(methodName, hasGUI, (result) =>
                {
                    if (_AbortMethodCollection != null)
                        _AbortMethodCollection.Remove(methodName);
                    if (result)
                    {
                        if (_AbortMethodCollection.Count > 0)
                        {
                            ProcessAbortMethods(callback);
                            return;
                        }
                        _ProcessingAbortMethods = false;
                        _IsMethodCancelled = false;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MethodPageDefinition cancelPage = GetCancelPageDefinition();
                            if (cancelPage == null)
                            {
                                Logger.Error("MethodWidget::ProcessAbortMethods:Failed to get cancel page definition from definition, it is not defined for method", LogType.FileAndServer);
                                return;
                            }
                            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, cancelPage.Name);
                            LoadLastPage();
                        }));
                    }
                    // Reached once per chain. Recursive calls return before this line, so only the
                    // innermost call reports true.
                    callback(true);
                });
            }
        }

        /// <summary>
        /// A GUI abort method is a page named after it: it is inserted after the current node,
        /// loaded, and reported as false at once. A non-GUI method runs through AbortMethodType on
        /// a thread-pool thread. Each early return below skips the callback, so the chain stops
        /// with _ProcessingAbortMethods still true. An empty name does nothing.
        /// </summary>
        public void ProcessAbortMethod(string name, bool hasGUI, AbortMethodCallback callback)
        {
            if (!string.IsNullOrEmpty(name))
            {
                _ProcessingAbortMethods = true;
                if (hasGUI)
                {
                    AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, name);
                    Load(_CurrentPage.Next);
                    callback(false);
                    return;
                }
                if (Device == null || Device.TypeLoader == null)
                {
                    Logger.Error("MethodWidget::ProcessAbortMethods:Failed to process the abort methods, Device or TypeLoader is null", LogType.FileAndServer);
                    return;
                }
                if (_MethodWidgetDefinition == null || string.IsNullOrEmpty(_MethodWidgetDefinition.AbortMethodType))
                {
                    Logger.Error("MethodWidget::ProcessAbortMethods:Failed to process the abort methods, MethodWidgetDefinition or AbortMethodType is empty", LogType.FileAndServer);
                    return;
                }
                var abortMethodType = Device.TypeLoader.LoadType(_MethodWidgetDefinition.AbortMethodType);
                if (abortMethodType == null)
                {
                    Logger.Error(string.Format("MethodWidget::ProcessAbortMethods:Failed to initialize the type {0}", _MethodWidgetDefinition.AbortMethodType), LogType.FileAndServer);
                    return;
                }
                // Abort method types are constructed with the Controller and the logger, whereas
                // page types receive only the device logger.
                _AbortMethod = Activator.CreateInstance(abortMethodType, new object[] { Controller, Logger });
                if (_AbortMethod == null)
                {
                    Logger.Error("MethodWidget::ProcessAbortMethods:Failed to create instance of DTMAbortMethods", LogType.FileAndServer);
                    return;
                }
                // An instance that is not an AbortMethod is kept in _AbortMethod but never
                // executed, and the callback never runs.
                if (_AbortMethod is AbortMethod)
                {
                    // ExecuteAbortMethod runs off the UI thread, and the instance itself is passed
                    // as its first argument.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(Object state)
                  {
                      (_AbortMethod as AbortMethod).ExecuteAbortMethod(_AbortMethod, name, (result) =>
                            {
                                if (_AbortMethodCollection != null)
                                    _AbortMethodCollection.Remove(name);
                                // The continuation changes the page list and the buttons, so the
                                // callback is queued back onto the UI thread.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    new Action(() =>
                                    {
                                        callback(true);
                                    }));
                            });
                  }));
                }
            }
        }
        #endregion

        /// <summary>
        /// Unhooks the button handlers and disposes every listed page, including the current one.
        /// It then unsubscribes from language changes, disposes the abort method, removes the
        /// controller from the device, and clears the placeholder and all references. Removing
        /// handlers with new delegate instances works because delegates compare equal by target and
        /// method. Afterwards _PageList and _AbortMethodCollection are null.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                #region UnRegister
                if (btnBack != null)
                    btnBack.Click -= new RoutedEventHandler(BackClick);
                if (btnCancel != null)
                    btnCancel.Click -= new RoutedEventHandler(OnCancelClick);
                if (btnFinish != null)
                    btnFinish.Click -= new RoutedEventHandler(FinishClick);
                if (btnNext != null)
                    btnNext.Click -= new RoutedEventHandler(OnNextClick);
                if (_PageList != null)
                {
                    foreach (var page in _PageList)
                    {
                        if (page != null)
                        {
                            page.Dispose();
                        }
                    }
                    _PageList.Clear();
                    _PageList = null;
                }
                if (Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }
                if (_AbortMethod != null && _AbortMethod is AbortMethod)
                {
                    (_AbortMethod as AbortMethod).Dispose();
                    _AbortMethod = null;
                }
                if (_AbortMethodCollection != null)
                {
                    _AbortMethodCollection.Clear();
                    _AbortMethodCollection = null;
                }
                if (Controller != null)
                    Device.RemoveWidget(Controller);
                WidgetPlaceHolder.Content = null;
                if (_CurrentPage != null)
                    _CurrentPage = null;
                if (_MethodCompletePage != null)
                    _MethodCompletePage = null;
                if (_MethodWidgetDefinition != null)
                    _MethodWidgetDefinition = null;
                #endregion
            }
            base.Dispose(isDisposable);
        }
    }
}
