using System.Collections.Generic;
using JallaFen.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UIWidgetTests : TestBase
    {
        public UIWidgetTests(AppFixture app) : base(app) { }

        [Fact]
        public void APanel_OpensAndCloses()
        {
            var panel = new GameObject("Panel").AddComponent<Panel>();
            panel.Close();
            Assert.False(panel.isOpen);
            panel.Open();
            Assert.True(panel.isOpen);
        }

        [Fact]
        public void AnAnimatedPanel_ClosesWhenItsAnimatorReachesClose_UnlessReopened()
        {
            var panel = new GameObject("Panel").AddComponent<AnimatedPanel>();
            var animator = panel.GetComponent<Animator>();
            panel.Open();
            Assert.True(panel.isOpen);

            panel.Close();
            Frames(3);
            Assert.False(panel.isOpen);
            Assert.True(panel.gameObject.activeSelf);
            animator.Play("CLOSE");
            Frames(2);
            Assert.False(panel.gameObject.activeSelf);

            panel.Open();
            animator.Play("OPEN");
            panel.Close();
            Frames(1);
            panel.Open();
            animator.Play("CLOSE");
            Frames(3);
            Assert.True(panel.isOpen);
        }

        static AutoTypeText Typer(string text, bool loop)
        {
            var go = new GameObject("Typer");
            go.SetActive(false);
            go.AddComponent<Text>().text = text;
            var typer = go.AddComponent<AutoTypeText>();
            typer.TimeBetweenCharacters = 0.1f;
            typer.TimeBetweenLoops = 0.2f;
            typer.Loop = loop;
            go.SetActive(true);
            return typer;
        }

        static List<string> Typed(AutoTypeText typer, int frames)
        {
            var seen = new List<string>();
            for (int i = 0; i < frames; i++)
            {
                Host.RunFrame(0.05f);
                seen.Add(typer.GetComponent<Text>().text);
            }
            return seen;
        }

        [Fact]
        public void AutoTypeText_TypesOverFrames_AndRestartsOnEnable()
        {
            var typer = Typer("abc", false);
            Assert.Equal(new[] { "", "a", "a", "ab", "ab", "abc", "abc" }, Typed(typer, 7));

            typer.gameObject.SetActive(false);
            typer.gameObject.SetActive(true);
            Assert.Equal("", typer.GetComponent<Text>().text);
            Assert.Equal(new[] { "", "a", "a", "ab", "ab", "abc", "abc", "abc", "abc", "abc" }, Typed(typer, 10));
        }

        [Fact]
        public void AutoTypeText_WithoutPlayOnEnable_KeepsItsMessageWhenEnabledAgain()
        {
            var typer = Typer("", false);
            typer.PlayOnEnable = false;
            typer.Play("Hi");
            Typed(typer, 6);

            typer.gameObject.SetActive(false);
            typer.gameObject.SetActive(true);
            Assert.Equal(new[] { "Hi", "Hi" }, Typed(typer, 2));
        }

        [Fact]
        public void AutoTypeText_Loops_AfterItsPause()
        {
            var typer = Typer("ab", true);
            Assert.Equal(new[] { "", "a", "a", "ab", "ab", "ab", "ab", "", "", "a" }, Typed(typer, 10));
        }

        static PointerEventData Pointer(float x, float y, GameObject dragged = null)
        {
            return new PointerEventData(null) { position = new Vector2(x, y), pointerDrag = dragged };
        }

        [Fact]
        public void DragAndDrop_MovesAnIcon_AndHighlightsTheContainer()
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var item = new GameObject("Item");
            item.SetActive(false);
            item.transform.SetParent(canvas.transform);
            var source = item.AddComponent<Image>();
            source.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(.5f, .5f));
            var highlight = new GameObject("Highlight").AddComponent<Image>();
            highlight.transform.SetParent(item.transform);
            var drag = item.AddComponent<DragElement>();
            Set(drag, "_iconSourceImage", source);
            Set(drag, "_dragHighlightImage", highlight);
            item.SetActive(true);
            var slot = new GameObject("Slot");
            slot.SetActive(false);
            slot.transform.SetParent(canvas.transform);
            var borders = slot.AddComponent<Image>();
            borders.color = new Color(1, 0, 0);
            var container = slot.AddComponent<DropContainer>();
            Set(container, "_bordersImage", borders);
            slot.SetActive(true);
            GameObject dropped = null;
            container.OnReceiveDrop += (c, go) => dropped = go;
            Assert.False(highlight.enabled);

            ExecuteEvents.Execute(item, Pointer(100, 200), ExecuteEvents.beginDragHandler);
            var icon = canvas.transform.GetChild(canvas.transform.childCount - 1);
            Assert.Equal("icon", icon.name);
            Assert.Same(source.sprite, icon.GetComponent<Image>().sprite);
            Assert.Equal(new Vector2(100, 100), ((RectTransform)icon).sizeDelta);
            Assert.False(icon.GetComponent<CanvasGroup>().blocksRaycasts);
            Assert.Equal(new Vector3(100, 200, 0), icon.position);
            Assert.True(highlight.enabled);

            ExecuteEvents.Execute(item, Pointer(300, 400), ExecuteEvents.dragHandler);
            Assert.Equal(new Vector3(300, 400, 0), icon.position);

            ExecuteEvents.Execute(slot, Pointer(300, 400), ExecuteEvents.pointerEnterHandler);
            Assert.Equal(new Color(1, 0, 0), borders.color);
            ExecuteEvents.Execute(slot, Pointer(300, 400, item), ExecuteEvents.pointerEnterHandler);
            Assert.Equal(container.BordersHighlightColor, borders.color);
            ExecuteEvents.Execute(slot, Pointer(300, 400, item), ExecuteEvents.pointerExitHandler);
            Assert.Equal(new Color(1, 0, 0), borders.color);
            ExecuteEvents.Execute(slot, Pointer(300, 400, item), ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(slot, Pointer(300, 400, item), ExecuteEvents.dropHandler);
            Assert.Same(item, dropped);
            Assert.Equal(new Color(1, 0, 0), borders.color);

            ExecuteEvents.Execute(item, Pointer(300, 400, item), ExecuteEvents.endDragHandler);
            Frames(1);
            Assert.True(icon == null);
            Assert.False(highlight.enabled);
        }

        [Fact]
        public void ADisabledDragElement_CancelsTheDrag()
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var item = new GameObject("Item");
            item.SetActive(false);
            item.transform.SetParent(canvas.transform);
            Set(item.AddComponent<DragElement>(), "_disableDrag", true);
            item.SetActive(true);
            var pointer = Pointer(10, 10, item);

            ExecuteEvents.Execute(item, pointer, ExecuteEvents.beginDragHandler);
            Assert.Null(pointer.pointerDrag);
            Assert.Equal(1, canvas.transform.childCount);
        }

        [Fact]
        public void FollowTransform_PlacesItselfOverItsTargetsScreenPosition()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);
            var target = new GameObject("Target").transform;
            target.position = new Vector3(1, 2, 0);
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var follower = new GameObject("Label").AddComponent<FollowTransformUIObject>();
            follower.transform.SetParent(canvas.transform);
            follower.targetTransform = target;
            follower.offset = new Vector3(0, 1, 0);

            Frames(1);
            Assert.Equal(new Vector3(108, 324, 0), follower.transform.localPosition);
            target.position = new Vector3(-1, 0, 0);
            Frames(1);
            Assert.Equal(new Vector3(-108, 108, 0), follower.transform.localPosition);
        }
    }
}
