/*
 * Checks the shared event bus: handlers run in subscription order until one sets cancelled,
 * subscription changes made during a dispatch apply only after it, publishing a type from inside
 * its own dispatch throws, and Post queues an event until a later frame. All Recorders share one
 * calls list, so each assertion reads the order of delivery, and Dispose unsubscribes every
 * handler made by Handler() so that none leaks into other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JallaFen;
using Xunit;

namespace Tests
{
    public class Ping : Event { public int value; }

    public class Recorder : IEventHandler<Ping>
    {
        public readonly List<string> calls;
        readonly string _name;
        public Action<Ping> onHandle;
        public Recorder(string name, List<string> calls) { _name = name; this.calls = calls; }
        public void Handle(Ping @event) { calls.Add(_name); onHandle?.Invoke(@event); }
    }

    public class Pong : Event { }

    public class PingPongRecorder : Recorder, IEventHandler<Pong>
    {
        public PingPongRecorder(string name, List<string> calls) : base(name, calls) { }
        /// <summary>
        /// Handle for Pong is explicit, so the object answers Pong only after
        /// Subscribe&lt;Pong&gt;, and it logs "pong" rather than its name.
        /// </summary>
        void IEventHandler<Pong>.Handle(Pong @event) { calls.Add("pong"); }
    }

    public class EventTests : TestBase
    {
        readonly List<string> _calls = new List<string>();
        readonly List<Recorder> _handlers = new List<Recorder>();

        public EventTests(AppFixture app) : base(app) { }

        Recorder Handler(string name)
        {
            var handler = new Recorder(name, _calls);
            _handlers.Add(handler);
            return handler;
        }

        public override void Dispose()
        {
            _handlers.ForEach(h => h.Unsubscribe());
            base.Dispose();
        }

        [Fact]
        public void Publish_ReachesHandlersInSubscriptionOrder_UntilCancelled()
        {
            Handler("a").Subscribe();
            ApplicationController.Events.Subscribe(Handler("b"));
            var c = Handler("c");
            c.Subscribe();
            // Handler "b" cancels the event, so "c" is skipped even though it is subscribed.
            _handlers[1].onHandle = e => e.cancelled = true;

            this.Publish(new Ping());
            Assert.Equal(new[] { "a", "b" }, _calls);

            c.Unsubscribe();
            _handlers[1].onHandle = null;
            _calls.Clear();
            this.Publish(new Ping());
            // "c" is now unsubscribed and nothing cancels, so again only "a" and "b" run.
            Assert.Equal(new[] { "a", "b" }, _calls);
        }

        [Fact]
        public void SubscribeAndUnsubscribe_DuringDispatch_TakeEffectAfterIt()
        {
            var a = Handler("a");
            var b = Handler("b");
            var late = Handler("late");
            a.Subscribe();
            b.Subscribe();
            a.onHandle = e => { b.Unsubscribe(); late.Subscribe(); };

            this.Publish(new Ping());
            // "b" was removed during the dispatch but still does not run, while "late" was added
            // and is not yet reached.
            Assert.Equal(new[] { "a" }, _calls);

            a.onHandle = null;
            _calls.Clear();
            this.Publish(new Ping());
            Assert.Equal(new[] { "a", "late" }, _calls);
        }

        [Fact]
        public void SubscriptionsToAnotherType_DuringDispatch_LeaveThePendingOneAlone()
        {
            var a = Handler("a");
            var late = new PingPongRecorder("late", _calls);
            _handlers.Add(late);
            a.Subscribe();
            a.onHandle = e =>
            {
                // Adding and then removing the Pong subscription mid-dispatch must not cancel the
                // pending Ping subscription. The later Pong publish reaches no handler, so only
                // "a" and "late" appear.
                ApplicationController.Events.Subscribe<Ping>(late);
                ApplicationController.Events.Subscribe<Pong>(late);
                ApplicationController.Events.Unsubscribe<Pong>(late);
            };

            this.Publish(new Ping());
            a.onHandle = null;
            _calls.Clear();
            this.Publish(new Ping());
            this.Publish(new Pong());
            Assert.Equal(new[] { "a", "late" }, _calls);
        }

        [Fact]
        public void Publish_OfTheSameTypeInsideItsDispatch_Throws_AndTheDispatchStillEnds()
        {
            var a = Handler("a");
            var late = Handler("late");
            a.Subscribe();
            // The nested Publish throws after "a" is logged. The subscription of "late" still
            // takes effect, giving "a", then "a" and "late" on the next publish.
            a.onHandle = e => { late.Subscribe(); this.Publish(new Ping()); };
            Assert.Throws<InvalidOperationException>(() => this.Publish(new Ping()));

            a.onHandle = null;
            this.Publish(new Ping());
            Assert.Equal(new[] { "a", "a", "late" }, _calls);
        }

        [Fact]
        public void Post_IsDeliveredByALaterFrame_AsItsOwnType_WithItsSenderAndStats()
        {
            var stats = (IEventStatsProvider)ApplicationController.Events;
            int processed = stats.TotalProcessed;
            Ping received = null;
            var a = Handler("a");
            a.Subscribe();
            a.onHandle = e => received = e;

            var ping = new Ping { value = 7 };
            this.Post(ping);
            Assert.Null(received);
            Assert.Equal(1, stats.TotalInQueue);

            // One frame drains the queue, which moves TotalInQueue from 1 to 0, adds 1 to
            // TotalProcessed and appends the event to the recent list.
            Frames(1);
            Assert.Same(ping, received);
            Assert.Same(this, received.sender);
            Assert.Equal(0, stats.TotalInQueue);
            Assert.Equal(processed + 1, stats.TotalProcessed);
            Assert.Same(ping, stats.GetRecentEvents().Last());

            var pong = new PingPongRecorder("b", _calls);
            ApplicationController.Events.Subscribe<Pong>(pong);
            // The static type is Event, yet delivery goes to Pong subscribers, so dispatch uses
            // the runtime type.
            Event posted = new Pong();
            this.Post(posted);
            Frames(1);
            ApplicationController.Events.Unsubscribe<Pong>(pong);
            Assert.Equal(new[] { "a", "pong" }, _calls);
        }

        [Fact]
        public void Post_OfACancelledEvent_IsNotDelivered()
        {
            Handler("a").Subscribe();
            // The cancelled flag is set before posting, so the queued event is dropped without
            // reaching "a".
            this.Post(new Ping { cancelled = true });
            Frames(1);
            Assert.Empty(_calls);
        }
    }
}
