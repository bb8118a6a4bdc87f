using System.Collections.Generic;
using System.Linq;
using JallaFen;
using JallaFen.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class UIManagerTests : TestBase, IEventHandler<OnOpenPanelNotFound>, IEventHandler<OnOpenPanelNotFoundByName>
    {
        readonly List<string> _notFound = new List<string>();

        public UIManagerTests(AppFixture app) : base(app)
        {
            ApplicationController.Events.Subscribe<OnOpenPanelNotFound>(this);
            ApplicationController.Events.Subscribe<OnOpenPanelNotFoundByName>(this);
        }

        public override void Dispose()
        {
            ApplicationController.Events.Unsubscribe<OnOpenPanelNotFound>(this);
            ApplicationController.Events.Unsubscribe<OnOpenPanelNotFoundByName>(this);
            base.Dispose();
        }

        void IEventHandler<OnOpenPanelNotFound>.Handle(OnOpenPanelNotFound @event) { _notFound.Add(@event.type.Name); }
        void IEventHandler<OnOpenPanelNotFoundByName>.Handle(OnOpenPanelNotFoundByName @event) { _notFound.Add(@event.name); }

        /// <summary>A UIManager whose serialized fields are set before it wakes.</summary>
        static UIManager Manager(params (string field, object value)[] fields)
        {
            var go = new GameObject("UI");
            go.SetActive(false);
            var manager = go.AddComponent<UIManager>();
            foreach (var f in fields) Set(manager, f.field, f.value);
            go.SetActive(true);
            return manager;
        }

        static void Click(Component target)
        {
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name).AddComponent<T>();
            child.transform.SetParent(parent.transform);
            return child;
        }

        [Fact]
        public void Panels_AreRegisteredScannedAndFound()
        {
            var manager = Manager();
            var canvas = new GameObject("Canvas");
            var main = Child<Panel>(canvas, "Main");
            var animated = Child<AnimatedPanel>(canvas, "Animated");
            animated.gameObject.SetActive(false);

            manager.RegisterPanel(main);
            manager.RegisterPanel(main);
            Assert.Single(manager.GetPanels());
            Assert.Same(main, manager.GetPanel("Main"));
            Assert.Same(main, manager.GetPanel(p => p.name.StartsWith("M")));
            Assert.Same(main, manager.GetPanel<Panel>());
            Assert.Null(manager.GetPanel<AnimatedPanel>());
            Assert.Null(manager.GetPanel(p => p.name == "Nothing"));
            Assert.Contains(logs, l => l.StartsWith("Error: The panel you are trying to get"));

            manager.ScanForPanels();
            Assert.Equal(new Panel[] { main, animated }, manager.GetPanels());
            manager.UnregisterPanel(main);
            Assert.Null(manager.GetPanel("Main"));
            Assert.Equal(new[] { "AnimatedPanel", "Main" }, _notFound);
        }

        [Fact]
        public void OpenPanel_WaitsForThePanel_AndRunsTheCallbackBeforeOpen()
        {
            var manager = Manager();
            var panel = new GameObject("Options").AddComponent<AnimatedPanel>();
            panel.gameObject.SetActive(false);
            var opened = new List<string>();

            manager.OpenPanel<AnimatedPanel>(p => opened.Add("typed:" + p.isOpen));
            manager.OpenPanel("Options", p => opened.Add("named:" + p.isOpen));
            Frames(2);
            Assert.Empty(opened);
            Assert.Equal(new[] { "AnimatedPanel", "Options" }, _notFound.Distinct());

            manager.RegisterPanel(panel);
            Frames(1);
            Assert.Equal(new[] { "typed:False", "named:True" }, opened);
            Assert.True(panel.isOpen);
        }

        static GameObject ButtonPrefab()
        {
            return Host.Prefab("Button", go =>
            {
                go.AddComponent<Button>();
                Child<Text>(go, "Label");
            });
        }

        static GameObject WindowPrefab(string name)
        {
            var button = ButtonPrefab();
            return Host.Prefab(name, go =>
            {
                var window = go.AddComponent<ModalWindow>();
                var picture = Child<Image>(go, "Picture");
                picture.gameObject.AddComponent<LayoutElement>();
                Set(window, "_buttonPrefab", button);
                Set(window, "_buttonsParentRect", Child<RectTransform>(go, "Buttons"));
                Set(window, "_titleText", Child<Text>(go, "Title"));
                Set(window, "_messageText", Child<Text>(go, "Message"));
                Set(window, "_imageComponent", picture);
            });
        }

        static Button[] Buttons(ModalWindow window)
        {
            return window.transform.FindTransformByName("Buttons").GetComponentsInChildren<Button>(false);
        }

        [Fact]
        public void ModalWindows_ShowTheirSettings_AndButtonsCloseThem()
        {
            var manager = Manager(("_modalWindowPrefabs", new List<GameObject> { WindowPrefab("Dialog"), WindowPrefab("Other") }));
            var calls = new List<string>();
            var settings = new ModalWindowSettings
            {
                title = "Save?",
                message = "Unsaved changes",
                image = new Texture2D(40, 20),
                buttons = new[] { new ModalWindowButton { text = "OK", onClickHandler = () => calls.Add("ok") }, new ModalWindowButton { text = "Cancel" } },
                onCloseHandler = () => calls.Add("closed")
            };

            manager.ShowModalWindow(settings);
            var window = manager.GetComponentsInChildren<ModalWindow>(true).Single(w => w.gameObject.activeSelf);
            Assert.Equal("Dialog", window.name);
            Assert.Equal("CANVAS:ModalWindow", window.transform.parent.name);
            Assert.Equal("Save?", window.transform.FindTransformByName("Title").GetComponent<Text>().text);
            var picture = window.transform.FindTransformByName("Picture");
            Assert.Equal(40, picture.GetComponent<Image>().sprite.rect.width);
            Assert.Equal(100, picture.GetComponent<LayoutElement>().preferredHeight);
            var buttons = Buttons(window);
            Assert.Equal(new[] { "OK", "Cancel" }, buttons.Select(b => b.GetComponentInChildren<Text>().text));
            window.OpenModalWindow(settings);
            Assert.Equal(buttons, Buttons(window));

            manager.ShowModalWindow(new ModalWindowSettings { title = "Dropped" }, "Other");
            Assert.Equal("Save?", window.transform.FindTransformByName("Title").GetComponent<Text>().text);

            Click(buttons[0]);
            Assert.Equal(new[] { "ok" }, calls);
            Assert.False(window.gameObject.activeSelf);

            manager.ShowModalWindow(new ModalWindowSettings { onCloseHandler = () => calls.Add("closed") });
            var close = Buttons(window).Single();
            Assert.Equal("Close", close.GetComponentInChildren<Text>().text);
            Assert.Contains(close, buttons);
            Assert.False(window.transform.FindTransformByName("Picture").gameObject.activeSelf);
            Click(close);
            Assert.Equal(new[] { "ok", "closed" }, calls);

            manager.ShowModalWindow(new ModalWindowSettings { onCloseHandler = () => calls.Add("closed again") });
            manager.ShowModalWindow(new ModalWindowSettings { title = "Other", overrideActiveModalWindow = true }, "Other");
            Assert.Equal(new[] { "ok", "closed", "closed again" }, calls);
            var other = manager.GetComponentsInChildren<ModalWindow>(true).Single(w => w.gameObject.activeSelf);
            Assert.Equal("Other", other.name);
            manager.CloseModalWindow();
            Assert.False(other.gameObject.activeSelf);
        }

        static GameObject TooltipPrefab(string name)
        {
            return Host.Prefab(name, go =>
            {
                var tooltip = go.AddComponent<Tooltip>();
                Set(tooltip, "_text", Child<Text>(go, "Text"));
                Set(tooltip, "_layoutElement", go.AddComponent<LayoutElement>());
                Set(tooltip, "_image", Child<Image>(go, "Image"));
            });
        }

        [Fact]
        public void Tooltips_ShowAtTheCursor_OneAtATime_AndHideForAModalWindow()
        {
            var manager = Manager(("_AutoCreateToolTipCanvas", true),
                ("_tooltipPrefabs", new List<GameObject> { TooltipPrefab("Tip"), TooltipPrefab("Other") }),
                ("_modalWindowPrefabs", new List<GameObject> { WindowPrefab("Dialog") }));
            var tips = manager.GetComponentsInChildren<Tooltip>(true);
            Host.SetMousePosition(new Vector3(300, 200, 0));

            manager.ShowTooltip(new TooltipSettings { message = "Hello", preferredWidth = 150, image = new Texture2D(8, 8) });
            Assert.True(tips[0].gameObject.activeSelf);
            Assert.Equal("CANVAS:Tooltip", tips[0].transform.parent.name);
            Assert.Equal("Hello", tips[0].GetComponentInChildren<Text>().text);
            Assert.Equal(150, tips[0].GetComponent<LayoutElement>().preferredWidth);
            Assert.Equal(8, tips[0].GetComponentInChildren<Image>().sprite.texture.width);
            Assert.Equal(new Vector3(300, 200, 0), tips[0].transform.position);

            manager.ShowTooltip(new TooltipSettings { message = "Second" }, "Other");
            Assert.False(tips[0].gameObject.activeSelf);
            Assert.True(tips[1].gameObject.activeSelf);
            Assert.False(tips[1].GetComponentInChildren<Image>().enabled);

            manager.HideTooltip();
            Assert.False(tips[1].gameObject.activeSelf);
            manager.ShowTooltip(new TooltipSettings { message = "Again" });
            manager.ShowModalWindow(new ModalWindowSettings());
            Assert.False(tips[0].gameObject.activeSelf);
        }

        class Cursor : ICursorPositionProvider
        {
            public Vector3 cursorPosition { get { return new Vector3(1900, 1000, 0); } }
        }

        static GameObject MenuPrefab()
        {
            var element = Host.Prefab("Item", go =>
            {
                go.AddComponent<Button>();
                go.AddComponent<ContextualMenuListElement>();
                Child<Text>(go, "Label");
            });
            return Host.Prefab("Menu", go =>
            {
                var menu = go.AddComponent<ContextualMenuList>();
                ((RectTransform)go.transform).sizeDelta = new Vector2(200, 100);
                Set(menu, "_elementPrefab", element.GetComponent<ContextualMenuListElement>());
            });
        }

        [Fact]
        public void TheContextualMenu_OpensAtTheCursor_RunsItems_AndHidesOnAClickElsewhere()
        {
            var manager = Manager(("_contextualMenuPrefab", MenuPrefab()));
            var menu = manager.GetComponentsInChildren<ContextualMenuList>(true).Single();
            var clicked = new List<string>();
            var items = new[]
            {
                new ContextualMenuItem { text = "Copy", onClick = i => clicked.Add(i.text) },
                new ContextualMenuItem { text = "Paste", interactable = false, onClick = i => clicked.Add(i.text) }
            };

            manager.ShowContextualMenu(new ContextualMenuItem[0]);
            Assert.False(menu.gameObject.activeSelf);

            Host.SetMousePosition(new Vector3(100, 100, 0));
            manager.ShowContextualMenu(items);
            var rect = (RectTransform)menu.transform;
            Assert.Equal(new Vector3(-860, -440, 0), rect.localPosition);
            Assert.Equal(new Vector2(0, 0), rect.pivot);
            var elements = menu.GetComponentsInChildren<ContextualMenuListElement>(false);
            Assert.Equal(new[] { "Copy", "Paste" }, elements.Select(e => e.GetComponentInChildren<Text>().text));
            Assert.Equal(Color.gray, elements[1].GetComponentInChildren<Text>().color);
            Assert.False(elements[1].GetComponent<Button>().interactable);

            Click(elements[0]);
            Host.ReleaseMouseButton(0);
            Click(elements[1]);
            Frames(1);
            Assert.Equal(new[] { "Copy" }, clicked);
            Assert.True(menu.gameObject.activeSelf);

            Host.SetTouches(1, TouchPhase.Began);
            Frames(1);
            Assert.True(menu.gameObject.activeSelf);
            Host.SetTouches(1, TouchPhase.Ended);
            Frames(1);
            Assert.False(menu.gameObject.activeSelf);
            Assert.Empty(menu.GetComponentsInChildren<ContextualMenuListElement>(true));

            CursorUtility.cursorPositionProvider = new Cursor();
            try
            {
                manager.ShowContextualMenu(items);
                Assert.Equal(new Vector3(940, 460, 0), rect.localPosition);
                Assert.Equal(new Vector2(1, 1), rect.pivot);
            }
            finally { CursorUtility.cursorPositionProvider = null; }
        }

        static GameObject StringElementPrefab()
        {
            return Host.Prefab("Entry", go => go.AddComponent<StringListElement>());
        }

        [Fact]
        public void AStringList_ShowsItsStrings_WithTheForcedAlignmentAndSize()
        {
            var list = new GameObject("List").AddComponent<StringList>();
            Set(list, "_elementPrefab", StringElementPrefab().GetComponent<StringListElement>());
            list.Add("first");
            Set(list, "fontSize", 0);
            list.Add("second");

            var texts = list.GetComponentsInChildren<Text>(false);
            Assert.Equal(new[] { "first", "second" }, texts.Select(t => t.text));
            Assert.Equal(TextAnchor.MiddleCenter, texts[0].alignment);
            Assert.Equal(20, texts[0].fontSize);
            Assert.Equal(14, texts[1].fontSize);
        }

        [Fact]
        public void AStringSelectBox_TakesTheValueChosenInItsList()
        {
            var box = new GameObject("Select");
            box.SetActive(false);
            var selectBox = box.AddComponent<StringSelectBox>();
            var list = Child<StringList>(box, "Options");
            var container = Child<RectTransform>(list.gameObject, "Content");
            Set(list, "_elementPrefab", StringElementPrefab().GetComponent<StringListElement>());
            Set(list, "_container", container);
            list.gameObject.SetActive(false);
            Set(selectBox, "_list", list);
            Set(selectBox, "_selectedText", Child<Text>(box, "Value"));
            selectBox.Options.AddRange(new[] { "red", "green" });
            box.SetActive(true);
            string changed = null;
            selectBox.OnValueChanged += v => changed = v;

            Click(selectBox);
            Assert.True(list.gameObject.activeSelf);
            var elements = container.GetComponentsInChildren<StringListElement>(false);
            Assert.Equal(new[] { "red", "green" }, elements.Select(e => e.Data));

            Click(elements[1]);
            Assert.Equal("green", changed);
            Assert.Equal("green", selectBox.SelectedValue);
            Assert.Equal("green", box.transform.FindTransformByName("Value").GetComponent<Text>().text);
            Assert.False(list.gameObject.activeSelf);
        }
    }
}
