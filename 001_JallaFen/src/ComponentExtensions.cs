/*
 * Extension methods that clone a GameObject and attach the clone under a component's transform, or
 * at the scene root when the component is null.
 */
using UnityEngine;

namespace JallaFen
{
  public static class ComponentExtensions
  {
    public static GameObject InstantiateChild (this Component parent, GameObject original, bool worldPositionStays = false)
    {
      // instantiate
      var clone = Object.Instantiate (original);

      // store copy's transform
      var cloneTransform = clone.transform;

      // set parent, leaving position the same
      cloneTransform.SetParent (parent == null ? null : parent.transform, worldPositionStays);

      // return clone
      return clone;
    }

    public static GameObject InstantiateChild (this Component parent, GameObject original, Vector3 pos, Quaternion rot)
    {
      // instantiate
      var clone = Object.Instantiate (original);
      var cloneTransform = clone.transform;
      cloneTransform.position = pos;
      cloneTransform.rotation = rot;
      // Position and rotation are set in world space first, and passing true keeps them through
      // the reparenting.
      cloneTransform.SetParent (parent == null ? null : parent.transform, true);
      return clone;
    }
  }
}
