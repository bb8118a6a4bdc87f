/*
 * Tests the services the application controller provides: the singleton controller kept across
 * scene loads, the posted-event queue worked off in LateUpdate under a time budget, the Registry
 * of objects by id and type, and the Pooler with its ScenePool component. Each class builds on
 * TestBase and the shared AppFixture. Registry and pooler tests tear down their state in Dispose,
 * because those services are static and outlive each test instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JallaFen;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ControllerTests : TestBase
    {
        public ControllerTests(AppFixture app) : base(app) { }

        [Fact]
        public void Start_WiresTheServices_AndKeepsTheControllerAcrossLoads()
        {
            // The fixture's InitProbe flag shows the controller's start-up ran.
            Assert.True(app.controllerObject.GetComponent<InitProbe>().initialized);
            // The controller sits in Unity's DontDestroyOnLoad scene, so it survives scene loads.
            Assert.Equal("DontDestroyOnLoad", app.controllerObject.scene.name);
            Assert.NotNull(app.controllerObject.GetComponent<ApplicationController>());
        }

        [Fact]
        public void ASecondController_RemovesOnlyItself()
        {
            var second = new GameObject("Second");
            second.AddComponent<ApplicationController>();
            // One frame lets the second controller's start-up run and remove itself.
            Frames(1);

            // Uses Unity's overloaded != rather than Assert.NotNull, which would miss a destroyed
            // object; the GameObject must survive while only its ApplicationController component
            // is removed.
            Assert.True(second != null);
            Assert.Null(second.GetComponent<ApplicationController>());
            Assert.Contains(logs, l => l.Contains("ApplicationController is a singleton"));
            Assert.NotNull(app.controllerObject.GetComponent<ApplicationController>());
        }

        class Slow : Event { }

        class SlowHandler : IEventHandler<Slow>
        {
            public int count;
            /// <summary>
            /// The 10 ms sleep makes one event use up a frame's budget, so the test can see events
            /// spread across frames.
            /// </summary>
            public void Handle(Slow @event) { count++; Thread.Sleep(10); }
        }

        [Fact]
        public void LateUpdate_SpreadsPostedEventsOverFrames_WithinItsTimeBudget()
        {
            var handler = new SlowHandler();
            handler.Subscribe();
            try
            {
                // Both events are posted before any frame runs; the test expects exactly one to be
                // handled per frame.
                this.Post(new Slow());
                this.Post(new Slow());
                Frames(1);
                Assert.Equal(1, handler.count);
                Frames(1);
                Assert.Equal(2, handler.count);
            }
            finally { handler.Unsubscribe(); }
        }
    }

    public class RegistryTests : TestBase
    {
        interface IService { }
        class Service : IService { }

        public RegistryTests(AppFixture app) : base(app) { }

        public override void Dispose()
        {
            // The registry is static and shared, so entries are removed before the next test.
            ApplicationController.Registry.Clear();
            base.Dispose();
        }

        [Fact]
        public void Register_KeepsTheFirstUnlessReplaced_AndResolvesByIdAndType()
        {
            var registry = ApplicationController.Registry;
            var first = new Service();
            var second = new Service();
            registry.Register(first, "svc");
            // A second Register under an id already in use keeps the first object.
            registry.Register(second, "svc");
            Assert.Same(first, registry.Resolve("svc"));

            // The true argument replaces the existing entry.
            registry.Register(second, "svc", true);
            Assert.Same(second, registry.Resolve<Service>("svc"));
            // Registered with T inferred as Service, the object is found as Service but not as
            // IService, either by id or through ResolveAll.
            Assert.Null(registry.Resolve<IService>("svc"));
            Assert.Same(second, registry.Resolve<Service>());
            Assert.Equal(new[] { second }, registry.ResolveAll<Service>());
            Assert.Empty(registry.ResolveAll<IService>());
        }

        [Fact]
        public void Remove_ByObjectOrKey_AndClear()
        {
            var registry = ApplicationController.Registry;
            var a = new Service();
            var b = new Service();
            // Registered explicitly as IService, unlike the previous test.
            registry.Register<IService>(a, "a");
            registry.Register<IService>(b, "b");

            // Remove reports true only when something was removed, whether given the object or its
            // key.
            Assert.True(registry.Remove(a));
            Assert.False(registry.Remove(a));
            Assert.True(registry.Remove("b"));
            Assert.False(registry.Remove("b"));
            Assert.Null(registry.Resolve<IService>());

            registry.Register(a, "a");
            // Clear empties the registry, so the id registered again no longer resolves.
            registry.Clear();
            Assert.Null(registry.Resolve("a"));
        }
    }

    public class PoolerTests : TestBase
    {
        /// <summary>
        /// Each test instance gets its own Coin prefab; the pooler itself is static and shared.
        /// </summary>
        readonly GameObject _prefab = Host.Prefab("Coin", go => { });
        readonly IPooler _pooler = ApplicationController.Pooler;

        public PoolerTests(AppFixture app) : base(app) { }

        public override void Dispose()
        {
            // Drops this test's pool so the shared pooler doesn't carry it into other tests.
            _pooler.DestroyPool(_prefab);
            base.Dispose();
        }

        /// <summary>
        /// The stats entry for this test's prefab; Single throws if the pool is absent.
        /// </summary>
        IObjectPool Pool() { return ((IPoolerStatsProvider)_pooler).GetPoolerContent().Single(p => p.prefab == _prefab); }

        [Fact]
        public void CreatePool_PreloadsUpToTheMaximum_ParkedUnderTheController()
        {
            // Ten instances are asked for, but the cap of four limits both count and maxCount to
            // 4. With a cap of 0 the preload is not limited, as the later CreatePool(..., 3, 0)
            // giving three shows.
            _pooler.CreatePool(_prefab, 10, 4);

            Assert.True(_pooler.Contains(_prefab.GetInstanceID()));
            Assert.Equal(4, Pool().count);
            Assert.Equal(4, Pool().maxCount);
            // The newest parked instance is the controller's last child, kept inactive.
            var parked = app.controllerObject.transform.GetChild(app.controllerObject.transform.childCount - 1).gameObject;
            Assert.Equal("Coin(Clone)", parked.name);
            Assert.False(parked.activeSelf);
        }

        [Fact]
        public void GetAndAdd_TakeFromThePool_ParentAndGiveBack()
        {
            _pooler.CreatePool(_prefab, 1, 2);
            var parent = new GameObject("Parent").transform;

            // With one parked instance and a cap of two, the first Get takes the parked one and
            // the second builds a fresh one, leaving a count of 0.
            var pooled = _pooler.GetAndParent(_prefab.GetInstanceID(), parent);
            var fresh = _pooler.GetAndParent(_prefab.GetInstanceID(), parent);
            Assert.True(pooled.activeSelf);
            Assert.Same(parent, pooled.transform.parent);
            Assert.Same(parent, fresh.transform.parent);
            Assert.Equal(0, Pool().count);

            var third = _pooler.Get(_prefab.GetInstanceID());
            _pooler.Add(pooled);
            _pooler.Add(fresh);
            _pooler.Add(third);
            var stranger = new GameObject("Stranger");
            // Three instances go back into a pool capped at two, and one object from no pool is
            // added as well; the extras are destroyed.
            _pooler.Add(stranger);
            // Unity destroys objects at the end of the frame, so one frame passes before checking.
            Frames(1);

            Assert.Equal(2, Pool().count);
            Assert.False(pooled.activeSelf);
            Assert.Same(app.controllerObject.transform, pooled.transform.parent);
            // Unity's overloaded == reports the destroyed instances as null.
            Assert.True(third == null);
            Assert.True(stranger == null);
            // An unknown prefab id gives null.
            Assert.Null(_pooler.Get(-1));
        }

        [Fact]
        public void APooledInstanceDestroyedElsewhere_IsSkipped()
        {
            _pooler.CreatePool(_prefab, 2, 0);
            var taken = _pooler.Get(_prefab.GetInstanceID());
            _pooler.Add(taken);
            // The parked instance is destroyed behind the pooler's back.
            Object.Destroy(taken);
            Frames(1);

            // Only the live instance is counted, and the next Get hands out a live object, not the
            // destroyed one.
            Assert.Equal(1, Pool().count);
            var next = _pooler.Get(_prefab.GetInstanceID());
            Assert.True(next != null && next != taken);
        }

        [Fact]
        public void ResourcesPaths_CreateAndGetPools()
        {
            Host.AddResource("Pools/Coin", _prefab);
            try
            {
                // Before any pool exists for the path, Contains is false and a plain Get returns
                // null.
                Assert.False(_pooler.Contains("Pools/Coin"));
                Assert.Null(_pooler.Get("Pools/Coin"));

                // With true, the pool is created from the resource at that path and one instance
                // is handed out at once, leaving none parked.
                var coin = _pooler.GetAndParent("Pools/Coin", null, true);
                Assert.True(_pooler.Contains("Pools/Coin"));
                Assert.Equal(0, Pool().count);
                Assert.Equal("Coin(Clone)", coin.name);

                _pooler.DestroyPool(_prefab);
                // Pools can also be created by resource path; a missing path gives null even with
                // true, and no pool is made for it.
                _pooler.CreatePool("Pools/Coin", 3, 0);
                Assert.Equal(3, Pool().count);
                Assert.Null(_pooler.Get("Pools/Missing", true));
                Assert.False(_pooler.Contains("Pools/Missing"));
            }
            finally { Host.AddResource("Pools/Coin", null); }
        }

        [Fact]
        public void DestroyPoolAndClear_DestroyTheParkedInstances()
        {
            _pooler.CreatePool(_prefab, 1, 0);
            var parked = app.controllerObject.transform.GetChild(app.controllerObject.transform.childCount - 1).gameObject;
            // DestroyPool removes the pool and destroys its parked instances; Clear below does the
            // same for every pool.
            _pooler.DestroyPool(_prefab);
            Frames(1);
            Assert.True(parked == null);
            Assert.False(_pooler.Contains(_prefab.GetInstanceID()));

            _pooler.CreatePool(_prefab, 1, 0);
            parked = app.controllerObject.transform.GetChild(app.controllerObject.transform.childCount - 1).gameObject;
            _pooler.Clear();
            Frames(1);
            Assert.True(parked == null);
            Assert.Empty(((IPoolerStatsProvider)_pooler).GetPoolerContent());
        }

        [Fact]
        public void ScenePool_CreatesMissingPools_AndDestroysOnlyItsOwn()
        {
            var other = Host.Prefab("Gem", go => { });
            _pooler.CreatePool(_prefab, 1, 0);
            try
            {
                var pools = new List<ScenePool.SerializedPool>
                {
                    new ScenePool.SerializedPool { prefab = _prefab, amountToPreload = 5 },
                    new ScenePool.SerializedPool { prefab = other, amountToPreload = 2, maxAmount = 1 },
                    null
                };
                // The ScenePool lists an existing pool, a new one with preload 2 and cap 1, and a
                // null entry that must be skipped.
                var prefabHolder = Host.Prefab("ScenePool", go => go.AddComponent<ScenePool>().pools = pools);
                var scenePool = Object.Instantiate(prefabHolder);

                // The existing pool stays at 1 instead of taking the requested 5, and the new pool
                // is capped at 1.
                Assert.Equal(1, Pool().count);
                Assert.Equal(1, ((IPoolerStatsProvider)_pooler).GetPoolerContent().Single(p => p.prefab == other).count);
                Object.Destroy(scenePool);
                Frames(1);
                // Destroying the ScenePool removes only the pool it created, not the one that
                // existed before.
                Assert.True(_pooler.Contains(_prefab.GetInstanceID()));
                Assert.False(_pooler.Contains(other.GetInstanceID()));
            }
            finally { _pooler.DestroyPool(other); }
        }
    }
}
