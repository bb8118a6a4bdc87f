/*
 * Checks the JallaFen extension helpers for colours, component and interface lookup, name search
 * in a hierarchy, list iteration, vector comparison and child instantiation, using the engine
 * stubs and the shared test host.
 */
using System.Collections.Generic;
using System.Linq;
using JallaFen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public interface IMarker { }
    public class Marked : MonoBehaviour, IMarker { }

    public class ExtensionTests : TestBase
    {
        public ExtensionTests(AppFixture app) : base(app) { }

        [Fact]
        public void Color32_ToHex()
        {
            var color = new Color32(255, 0, 128, 10);
            // Each channel becomes two lowercase hex digits: 255, 0, 128, 10 give ff, 00, 80, 0a.
            // The RGB form drops the alpha pair.
            Assert.Equal("ff00800a", color.ColorToRGBAHex());
            Assert.Equal("ff0080", color.ColorToRGBHex());
        }

        [Fact]
        public void GameObjectHelpers_FindComponentsAndInterfaces()
        {
            var root = new GameObject("root");
            var child = new GameObject("child");
            child.transform.SetParent(root.transform);
            var grandchild = new GameObject("leaf");
            grandchild.transform.SetParent(child.transform);
            var marked = grandchild.AddComponent<Marked>();
            child.SetActive(false);

            // The second call returns the component added by the first, so root ends with exactly
            // one Marked.
            Assert.Same(root.GetOrAddComponent<Marked>(), root.GetOrAddComponent<Marked>());
            Assert.Single(root.GetComponents<Marked>());
            // The test expects the leaf's component to be found even though child is inactive and
            // includeInactive is false.
            Assert.Same(marked, child.GetComponentInChildren<Marked>(false));
            Assert.Same(root.GetComponent<Marked>(), root.GetInterface<IMarker>());
            Assert.Single(root.GetInterfaces<IMarker>());
            // Asking GetInterface for a class rather than an interface gives null, and
            // GetInterfaces gives an empty result, each logging "is not an interface".
            Assert.Null(root.GetInterface<Marked>());
            Assert.Empty(root.GetInterfaces<Marked>());
            Assert.Contains(logs, l => l.Contains("is not an interface"));
        }

        [Fact]
        public void TransformHelpers_FindByName_DepthFirst()
        {
            var root = new GameObject("root").transform;
            var a = new GameObject("x").transform;
            a.SetParent(root);
            var b = new GameObject("x").transform;
            b.SetParent(a);

            Assert.Same(a, root.FindTransformByName("x"));
            // Search goes parent before child, so the direct child a comes first and the
            // first-match form also returns a.
            Assert.Equal(new[] { a, b }, root.FindTransformsByName("x"));
            Assert.Null(root.FindTransformByName("y"));
            // With no match the list form returns null, not an empty list.
            Assert.Null(root.FindTransformsByName("y"));
        }

        [Fact]
        public void DoOnAllElements_AllowsTheListToChange()
        {
            var list = new List<int> { 1, 2, 3 };
            var seen = new List<int>();
            // Every element is visited although each is removed during its own callback.
            list.DoOnAllElements(i => { seen.Add(i); list.Remove(i); });
            Assert.Equal(new[] { 1, 2, 3 }, seen);
            Assert.Empty(list);
        }

        [Fact]
        public void Approximately_ComparesTheSquaredDistance()
        {
            // The offsets 0.03 and 0.04 square to 0.0009 and 0.0016, so the default threshold
            // falls between those squared distances. The explicit 0.3 accepts 0.5 because 0.25 is
            // below it.
            Assert.True(new Vector3(1, 1, 1).Approximately(new Vector3(1.03f, 1, 1)));
            Assert.False(new Vector3(1, 1, 1).Approximately(new Vector3(1.04f, 1, 1)));
            Assert.True(new Vector2(0, 0).Approximately(new Vector2(0.5f, 0), 0.3f));
        }

        [Fact]
        public void InstantiateChild_KeepsLocalOrWorldPose()
        {
            var parent = new GameObject("parent");
            parent.transform.position = new Vector3(10, 0, 0);
            var prefab = Host.Prefab("child", go => go.transform.position = new Vector3(1, 2, 3));

            var local = parent.transform.InstantiateChild(prefab);
            var world = parent.transform.InstantiateChild(prefab, new Vector3(5, 5, 5), Quaternion.Euler(0, 90, 0));
            var root = ((Component)null).InstantiateChild(prefab);

            Assert.Same(parent.transform, local.transform.parent);
            // Without a pose the prefab's (1,2,3) is kept as a local position, so the parent at
            // (10,0,0) puts the child at (11,2,3).
            Assert.Equal(new Vector3(11, 2, 3), local.transform.position);
            Assert.Equal(new Vector3(5, 5, 5), world.transform.position);
            // The given pose is in world space: world (5,5,5) minus the unrotated parent's
            // (10,0,0) gives local (-5,5,5).
            Assert.Equal(new Vector3(-5, 5, 5), world.transform.localPosition);
            // A null parent component creates the instance at the root.
            Assert.Null(root.transform.parent);
        }
    }
}
