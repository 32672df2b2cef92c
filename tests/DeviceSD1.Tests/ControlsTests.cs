/*
 * xUnit tests that build controls-library objects directly and check their behaviour against fakes
 * for the log, controller, controls and widgets. Each test sets up a small object graph, makes one
 * or two calls, and asserts on what the fakes recorded or on what lookups return. The page tests
 * rely on a FakeController that records subscriptions. The lookup tests feed identical inputs to
 * two controller classes so that any difference in outcome comes from the class alone.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DeviceSD1.Controls;
using uDPI.Configuration;
using uDPI.UI;
using uDPI.UI.Mediators;
using Xunit;

namespace DeviceSD1.Tests
{
    /// <summary>The parts of the controls library (003) whose code runs without WPF.</summary>
    public class ControlsTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so every test gets a fresh
        /// FakeLog and no test sees another's logged entries.
        /// </summary>
        private readonly FakeLog _Log = new FakeLog();

        [Fact]
        public void AButtonWithoutAnActionActsUnderItsOwnName()
        {
            // Action is never set here, so the assertion expects it to fall back to Name; the next
            // step checks that an explicit value then replaces the fallback.
            var button = new ButtonDefinition { Name = "ZeroSpanCalibration" };
            Assert.Equal("ZeroSpanCalibration", button.Action);

            button.Action = "LaunchMethod";
            Assert.Equal("LaunchMethod", button.Action);
        }

        [Fact]
        public void AMethodPageLayoutFindsItsSubscriptionsAndMediatorsAmongItsChildren()
        {
            var layout = new MethodPageLayoutDefinition();
            var subscriptions = new SubscriptionCollctionDefinition();
            var mediators = new WidgetMediatorsDefinition();
            // The unrelated ViewDefinition goes in first, and mediators go in before
            // subscriptions, so neither property can simply return the first child or a child at a
            // fixed position.
            layout.Children.Add(new ViewDefinition());
            layout.Children.Add(mediators);
            layout.Children.Add(subscriptions);

            Assert.Same(subscriptions, layout.Subscriptions);
            Assert.Same(mediators, layout.Mediators);
            // A layout with no children must give null for Subscriptions rather than throw.
            Assert.Null(new MethodPageLayoutDefinition().Subscriptions);
        }

        [Fact]
        public void AMethodPageSubscribesItsSubscriptionsOnEnterAndUnsubscribesThemOnLeave()
        {
            var controller = new FakeController(_Log);
            var subscriptions = new SubscriptionCollctionDefinition();
            subscriptions.Children.Add(new SubscriptionDefinition { Name = "Concentration" });
            subscriptions.Children.Add(new SubscriptionDefinition { Name = "Status" });
            // The subscriptions are added to the layout only after it is assigned, so the page has
            // to read its layout's children when Enter runs, not when PageDefinition is set.
            var page = new MethodPage(_Log) { Controller = controller, PageDefinition = new MethodPageLayoutDefinition() };
            page.PageDefinition.Children.Add(subscriptions);

            page.Enter();
            // Subscriptions are expected in the order they were added: Concentration, then Status.
            Assert.Equal(new[] { "Concentration", "Status" }, controller.Subscribed.Select(s => s.Name));

            page.Leave();
            // Leave must unsubscribe the same sequence that Enter subscribed, element by element
            // and in the same order.
            Assert.Equal(controller.Subscribed, controller.Unsubscribed);
        }

        [Fact]
        public void AMethodWidgetFindsTheControlRegisteredLastUnderANameWhereAWidgetFindsTheFirst()
        {
            var first = new FakeControl("ErrorMessage");
            var last = new FakeControl("ErrorMessage");
            var widget = new WidgetController(null, _Log);
            var method = new MethodWidgetController(null, _Log);
            // Both controllers receive the same two controls, which share one name, in the same
            // order.
            foreach (var controller in new WidgetController[] { widget, method })
            {
                controller.AddControl(first);
                controller.AddControl(last);
            }

            // For a duplicated name the plain widget controller returns the control added first
            // and the method controller the one added last. A name that was never added gives null
            // rather than an exception.
            Assert.Same(first, widget.GetControl("ErrorMessage"));
            Assert.Same(last, method.GetControl("ErrorMessage"));
            Assert.Null(method.GetControl("Other"));
        }

        [Fact]
        public void RefreshingAWidgetsFormattedValuesRefreshesThoseOfItsChildWidgets()
        {
            var child = new FakeController(_Log);
            // The parent's widget holds one child widget whose Controller is child. One refresh of
            // the parent must reach that child exactly once, so the count is 1, not 0 or 2.
            WidgetController parent = new FakeController(_Log, new FakeWidget { Widgets = { new FakeWidget { Controller = child } } });
            parent.RefreshFormattedValue();
            Assert.Equal(1, child.FormattedValueRefreshes);
        }

        [Fact]
        public void AMediatorIsRegisteredOnceUnderItsNameAndNotWithoutOne()
        {
            var controller = new WidgetController(null, _Log);
            // The second "Zero" mediator is a duplicate and the unnamed one has no key, so the
            // collection should end with the single name "Zero".
            controller.RegisterMediator(new Mediator("Zero", _Log));
            controller.RegisterMediator(new Mediator("Zero", _Log));
            controller.RegisterMediator(new Mediator(null, _Log));

            Assert.Equal(new[] { "Zero" }, controller.MediatorCollection.Select(m => m.Name));
        }

        [Fact]
        public void AnAbortMethodRunsTheNamedMethodOfTheObjectItIsGivenAndReportsItsEnd()
        {
            // ended starts as null so that a callback that never runs (null) is told apart from
            // one that reports false.
            bool? ended = null;
            // The method is given by name, "Abort", on an object of an otherwise unrelated type.
            // The callback is expected to receive true once that method's result has ended.
            new AbortMethod(null, _Log).ExecuteAbortMethod(new Abortable(), "Abort", result => ended = result);
            Assert.True(ended);
        }

        private class Abortable
        {
            /// <summary>
            /// Task implements IAsyncResult, and Task.CompletedTask is already complete, so the
            /// abort ends at once.
            /// </summary>
            public IAsyncResult Abort() { return Task.CompletedTask; }
        }

        private class Mediator : WidgetMediatorBase
        {
            /// <summary>
            /// The second argument of the base constructor is passed as null, since these tests
            /// need only the name and the log.
            /// </summary>
            public Mediator(string name, uDPI.Log.ILogger log) : base(name, null, log) { }
        }
    }
}
