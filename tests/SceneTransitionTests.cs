/*
 * Tests the application controller's scene transitions: SceneTransition requests passed to
 * this.Execute, the per-scene SceneManager hooks, loading screens, and the OnSceneLoadStarted and
 * OnSceneLoadCompleted events. RecordingSceneManager logs each hook with the scene name and
 * IsLoading flag, so tests can compare the exact call order; FailingSceneManager throws in
 * StartSceneLoad or partway through LoadScene. The constructor registers scenes A, B and C with
 * recording managers and Plain with none, switches to Plain, clears the log and subscribes to both
 * events. Transition waits on the completion events, and Dispose unsubscribes and puts the
 * controller settings back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JallaFen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class RecordingSceneManager : JallaFen.SceneManager
    {
        /// <summary>
        /// Static, because each manager is created inside a registered scene and tests read the log
        /// after that scene has been unloaded.
        /// </summary>
        public static readonly List<string> calls = new List<string>();

        public override void StartSceneUnload() { calls.Add("unload:" + SceneName); }
        /// <summary>
        /// The base StartSceneLoad runs before the entry is recorded.
        /// </summary>
        public override void StartSceneLoad() { base.StartSceneLoad(); calls.Add("load:" + SceneName); }
        /// <summary>
        /// The tests expect IsLoading to be False here, while the coroutine logs True.
        /// </summary>
        public override void CompleteSceneLoad() { calls.Add("complete:" + SceneName + ":" + IsLoading); }

        /// <summary>
        /// Sets the message and progress the loading-screen test reads ("Loading A", 0.5), then
        /// holds for two frames so the screen can show them.
        /// </summary>
        protected override IEnumerator LoadScene()
        {
            calls.Add("coroutine:" + SceneName + ":" + IsLoading);
            LoadingMessage = "Loading " + SceneName;
            LoadingProgress = 0.5f;
            yield return null;
            yield return null;
        }
    }

    /// <summary>Throws in StartSceneLoad when asked, else in its LoadScene after a frame.</summary>
    public class FailingSceneManager : JallaFen.SceneManager
    {
        /// <summary>
        /// Set by the FailStart scene factory; the FailLoad factory leaves it false.
        /// </summary>
        public bool failOnStart;

        /// <summary>
        /// When failOnStart is false nothing happens here, and LoadScene throws instead.
        /// </summary>
        public override void StartSceneLoad() { if (failOnStart) throw new System.InvalidOperationException("start failed"); }

        protected override IEnumerator LoadScene()
        {
            yield return null;
            throw new System.InvalidOperationException("load failed");
        }
    }

    /// <summary>
    /// Both event handlers append to _events, which Transition and the tests count to know when a
    /// transition started or finished.
    /// </summary>
    public class SceneTransitionTests : TestBase, IEventHandler<OnSceneLoadStarted>, IEventHandler<OnSceneLoadCompleted>
    {
        readonly List<string> _events = new List<string>();
        readonly ApplicationController _controller;

        public SceneTransitionTests(AppFixture app) : base(app)
        {
            _controller = app.controllerObject.GetComponent<ApplicationController>();
            foreach (var name in new[] { "A", "B", "C" })
            {
                // Each scene factory captures its own scene name.
                var scene = name;
                Host.RegisterScene(scene, () => new GameObject(scene + "-manager").AddComponent<RecordingSceneManager>());
            }
            // Plain has no SceneManager, so switching to it leaves CurrentSceneManager null.
            Host.RegisterScene("Plain", () => new GameObject("no manager"));
            UnityEngine.SceneManagement.SceneManager.LoadScene("Plain");
            // One frame lets the Plain load finish before the log is cleared, so no earlier
            // manager calls leak into a test.
            Frames(1);
            RecordingSceneManager.calls.Clear();
            ApplicationController.Events.Subscribe<OnSceneLoadStarted>(this);
            ApplicationController.Events.Subscribe<OnSceneLoadCompleted>(this);
        }

        public override void Dispose()
        {
            ApplicationController.Events.Unsubscribe<OnSceneLoadStarted>(this);
            ApplicationController.Events.Unsubscribe<OnSceneLoadCompleted>(this);
            // The theory may change this flag; it is set back to true for the next test.
            _controller.useDeprecatedApplicationLoad = true;
            Set(_controller, "_loadingScreenPrefabs", new List<GameObject>());
            base.Dispose();
        }

        void IEventHandler<OnSceneLoadStarted>.Handle(OnSceneLoadStarted @event) { _events.Add("started"); }
        void IEventHandler<OnSceneLoadCompleted>.Handle(OnSceneLoadCompleted @event) { _events.Add("completed"); }

        /// <summary>
        /// Counts the completion events before starting, then waits (limit 200) until exactly the
        /// expected number of new ones arrive; TransitionsAskedForDuringAnother expects 2 because
        /// it queued earlier requests.
        /// </summary>
        void Transition(SceneTransition transition, int completions = 1)
        {
            int before = _events.Count(e => e == "completed");
            this.Execute(transition);
            Assert.True(Until(() => _events.Count(e => e == "completed") == before + completions, 200));
        }

        /// <summary>
        /// Builds a transition for one or more scenes that shows no loading screen.
        /// </summary>
        static SceneTransition NoScreen(params string[] scenes) { return new SceneTransition(scenes) { useLoadingScreen = false }; }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, true)]
        [InlineData(false, false)]
        [InlineData(true, false)]
        public void ASingleTransition_UnloadsLoadsAndReports(bool useAsync, bool deprecatedLoad)
        {
            _controller.useDeprecatedApplicationLoad = deprecatedLoad;
            // Loads A first, so the transition under test has a current manager to unload.
            Transition(new SceneTransition("A") { useLoadingScreen = false, useAsync = useAsync, parameter = 42 });
            RecordingSceneManager.calls.Clear();
            _events.Clear();

            this.Execute(new SceneTransition("B") { useLoadingScreen = false, useAsync = useAsync, parameter = 7 });
            // "started" is raised by Execute itself, and CurrentTransition holds the running
            // request until it completes.
            Assert.Equal(new[] { "started" }, _events);
            Assert.Equal(7, ApplicationController.CurrentTransition.parameter);
            Assert.True(Until(() => _events.Count == 2, 200));

            Assert.Equal(new[] { "started", "completed" }, _events);
            // Expected order: the old manager's unload, the new manager's StartSceneLoad, its
            // LoadScene coroutine while IsLoading is true, then CompleteSceneLoad with IsLoading
            // false.
            Assert.Equal(new[] { "unload:A", "load:B", "coroutine:B:True", "complete:B:False" }, RecordingSceneManager.calls);
            Assert.Equal("B", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("B", ApplicationController.CurrentSceneManager.SceneName);
            Assert.Null(ApplicationController.CurrentTransition);
            // A's manager no longer exists after the switch.
            Assert.Null(Object.FindObjectsOfType(typeof(RecordingSceneManager)).Cast<RecordingSceneManager>().FirstOrDefault(m => m.SceneName == "A"));
        }

        [Fact]
        public void SeveralScenes_TheFirstSingleAndTheRestAdditive()
        {
            // A is loaded singly and B additively after it, each through its full sequence, A
            // before B; unload entries are left out of the comparison.
            Transition(NoScreen("A", "B"));
            Assert.Equal(new[] { "load:A", "coroutine:A:True", "complete:A:False", "load:B", "coroutine:B:True", "complete:B:False" },
                RecordingSceneManager.calls.Where(c => !c.StartsWith("unload")));
            Assert.Equal("A", ApplicationController.CurrentSceneManager.SceneName);

            RecordingSceneManager.calls.Clear();
            // An additive transition keeps A as the current manager, leaving three managers alive.
            Transition(new SceneTransition("C") { additive = true, useLoadingScreen = false });
            Assert.Equal(new[] { "load:C", "coroutine:C:True", "complete:C:False" }, RecordingSceneManager.calls);
            Assert.Equal("A", ApplicationController.CurrentSceneManager.SceneName);
            Assert.Equal(3, Object.FindObjectsOfType(typeof(RecordingSceneManager)).Length);

            Transition(NoScreen("Plain"));
            Assert.Null(ApplicationController.CurrentSceneManager);
        }

        /// <summary>
        /// Builds a loading-screen prefab whose Text and Image children are wired into
        /// LoadingScreen's private fields; the prefab name is what loadingScreenName is matched
        /// against.
        /// </summary>
        GameObject ScreenPrefab(string name)
        {
            return Host.Prefab(name, go =>
            {
                var message = new GameObject("Message").AddComponent<Text>();
                message.transform.SetParent(go.transform);
                var bar = new GameObject("Bar").AddComponent<Image>();
                bar.transform.SetParent(go.transform);
                Set(go.AddComponent<LoadingScreen>(), "_messageText", message);
                Set(go.GetComponent<LoadingScreen>(), "_progressImage", bar);
            });
        }

        /// <summary>
        /// Null when no screen is shown; SingleOrDefault throws if two are up at once.
        /// </summary>
        LoadingScreen ShownScreen() { return (LoadingScreen)Object.FindObjectsOfType(typeof(LoadingScreen)).SingleOrDefault(); }

        [Fact]
        public void TheLoadingScreen_ShowsTheManagersProgress_WhileItLoads()
        {
            Set(_controller, "_loadingScreenPrefabs", new List<GameObject> { ScreenPrefab("Plain"), ScreenPrefab("Fancy") });

            this.Execute(new SceneTransition("A") { loadingScreenName = "Fancy" });
            Assert.Equal("Fancy(Clone)", ShownScreen().name);
            // The screen mirrors the manager's LoadingMessage and LoadingProgress while the
            // coroutine runs.
            Assert.True(Until(() => ShownScreen().GetComponentInChildren<Text>().text == "Loading A", 20));
            Assert.Equal(0.5f, ShownScreen().GetComponentInChildren<Image>().fillAmount);
            Assert.True(Until(() => _events.Contains("completed"), 20));
            // The screen is gone one frame after completion.
            Frames(1);
            Assert.Null(ShownScreen());

            this.Execute(new SceneTransition("B"));
            // With no name given, the Plain screen is shown.
            Assert.Equal("Plain(Clone)", ShownScreen().name);
            Assert.True(Until(() => _events.Count(e => e == "completed") == 2, 20));

            // An unknown screen name shows no screen, and the transition still completes.
            this.Execute(new SceneTransition("C") { loadingScreenName = "Missing" });
            Assert.Null(ShownScreen());
            Assert.True(Until(() => _events.Count(e => e == "completed") == 3, 20));
            this.Execute(NoScreen("A"));
            Assert.Null(ShownScreen());
        }

        [Fact]
        public void ATransitionWhoseSceneManagerThrows_Ends_AndTheQueuedOneRuns()
        {
            Host.RegisterScene("FailLoad", () => new GameObject("manager").AddComponent<FailingSceneManager>());
            Host.RegisterScene("FailStart", () => new GameObject("manager").AddComponent<FailingSceneManager>().failOnStart = true);
            Set(_controller, "_loadingScreenPrefabs", new List<GameObject> { ScreenPrefab("Plain") });

            // A second request made while the failing one runs must still reach complete:A once
            // the failure ends the first.
            this.Execute(new SceneTransition("FailLoad"));
            this.Execute(NoScreen("A"));
            Assert.True(Until(() => RecordingSceneManager.calls.Contains("complete:A:False"), 20));

            // The same holds when the failure happens in StartSceneLoad.
            this.Execute(new SceneTransition("FailStart"));
            this.Execute(NoScreen("B"));
            Assert.True(Until(() => RecordingSceneManager.calls.Contains("complete:B:False"), 20));
            Assert.Null(ShownScreen());
            Assert.Null(ApplicationController.CurrentTransition);
            // Across the four requests the test expects three completion events in all.
            Assert.Equal(3, _events.Count(e => e == "completed"));
        }

        [Fact]
        public void TransitionsAskedForDuringAnother_OnlyTheLatestWaits()
        {
            // B and C are both asked for while A runs; only the latest waiting request runs, so B
            // never loads and two completions arrive (A and C).
            this.Execute(NoScreen("A"));
            this.Execute(NoScreen("B"));
            Transition(NoScreen("C"), 2);
            Assert.Equal(new[] { "load:A", "load:C" }, RecordingSceneManager.calls.Where(c => c.StartsWith("load")));
        }

        [Fact]
        public void TheActiveScene_IsSkippedUnlessForced()
        {
            Transition(NoScreen("A"));
            RecordingSceneManager.calls.Clear();
            // Asking again for the active scene A does not load it.
            Transition(NoScreen("A"));
            Assert.DoesNotContain("load:A", RecordingSceneManager.calls);

            // The true argument sets forceReload, which makes A load again.
            this.Execute(new SceneTransition(true, "A") { useLoadingScreen = false });
            Assert.True(ApplicationController.CurrentTransition.forceReload);
            Assert.True(Until(() => RecordingSceneManager.calls.Contains("complete:A:False"), 20));
        }

        [Fact]
        public void SceneTransitionOnStart_LoadsTheMainSceneThenItsAdditiveScenesOnce()
        {
            // The Boot scene's starter names B as the main scene and C, B, C as additive scenes;
            // the expected loads are B once and C once, so duplicates and the main scene are
            // dropped from the additive list.
            Host.RegisterScene("Boot", () =>
            {
                var starter = new GameObject("starter").AddComponent<SceneTransitionOnStart>();
                Set(starter, "_nextScene", "B");
                Set(starter, "_additiveScenes", new[] { "C", "B", "C" });
                Set(starter, "_useLoadingScreen", false);
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Boot");

            Assert.True(Until(() => _events.Contains("completed"), 20));
            Assert.Equal(new[] { "load:B", "load:C" }, RecordingSceneManager.calls.Where(c => c.StartsWith("load")));
        }

        [Fact]
        public void TransitionsWithNoScenesOrABlankFirstScene_DoNothing()
        {
            // A transition with no scenes, or with a blank first scene, raises no events and
            // leaves no current transition.
            this.Execute(new SceneTransition());
            this.Execute(new SceneTransition("", "A"));
            Frames(3);
            Assert.Empty(_events);
            Assert.Null(ApplicationController.CurrentTransition);
        }
    }
}
