/*
 * Checks the shared command registry on ApplicationController: each command type has one handler,
 * the first one registered, and a handler's exception is logged rather than thrown. Both handlers
 * are unregistered in Dispose, because the registry outlives each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JallaFen;
using Xunit;

namespace Tests
{
    public class Order : Command { public string item; }

    public class OrderHandler : ICommandHandler<Order>
    {
        public readonly List<string> items = new List<string>();
        public bool fail;
        public void Execute(Order command)
        {
            if (fail) throw new InvalidOperationException("out of stock");
            items.Add(command.item);
        }
    }

    public class CommandTests : TestBase
    {
        readonly OrderHandler _first = new OrderHandler();
        readonly OrderHandler _second = new OrderHandler();

        public CommandTests(AppFixture app) : base(app) { }

        public override void Dispose()
        {
            // Unregistering a handler that does not hold the slot is harmless, as the first test
            // shows, so both calls are made unconditionally.
            _first.UnregisterHandler();
            _second.UnregisterHandler();
            base.Dispose();
        }

        [Fact]
        public void Execute_ReachesTheFirstHandler_AndOnlyItsOwnerUnregistersIt()
        {
            _first.RegisterHandler();
            ApplicationController.Commands.RegisterHandler(_second);

            this.Execute(new Order { item = "tea" });
            ApplicationController.Commands.Execute(new Order { item = "cake" });
            Assert.Equal(new[] { "tea", "cake" }, _first.items);
            Assert.Empty(_second.items);

            // _second never won the slot, so unregistering it leaves _first in place and "jam"
            // still reaches _first, making three items.
            _second.UnregisterHandler();
            this.Execute(new Order { item = "jam" });
            Assert.Equal(3, _first.items.Count);

            _first.UnregisterHandler();
            this.Execute(new Order { item = "lost" });
            Assert.Equal(3, _first.items.Count);
        }

        [Fact]
        public void AHandlersException_IsLoggedAndSwallowed()
        {
            _first.fail = true;
            _first.RegisterHandler();

            this.Execute(new Order { item = "tea" });

            Assert.Contains(logs, l => l.Contains("out of stock"));
            var handlers = ((ICommandStatsProvider)ApplicationController.Commands).GetRegisteredHandlers();
            // The throwing handler stays registered after its failure.
            Assert.Same(_first, handlers.Single(h => h.Key == typeof(Order)).Value);
        }
    }
}
