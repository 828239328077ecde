/*
 * Helpers for walking and building the Transform hierarchy: finding the topmost ancestor or the
 * nearest ancestor with a component, fetching a component on a named child, creating empty or
 * single-component objects under a parent, and destroying every child. The GameObject overloads
 * forward to the Transform ones.
 */
using UnityEngine;

namespace Quavinix
{
public static class ObjectUtil
{
static public bool IsSceneRoot(GameObject gobj)
{
    return gobj.transform.parent == null;
}

static public bool IsSceneRoot(Transform transform)
{
    return transform.parent == null;
}

static public GameObject FindSceneRoot(GameObject gobj)
{
    return FindSceneRoot(gobj.transform);
}

static public GameObject FindSceneRoot(Transform target)
{
    // Climbs parent links until none remain, so an object with no parent returns itself.
    while (target.parent != null)
    {
        target = target.parent;
    }

    return target.gameObject;
}

static public T FindParentOfType<T>(GameObject gobj) where T : Component
{
    return FindParentOfType<T>(gobj.transform);
}

static public T FindParentOfType<T>(Transform target) where T : Component
{
    // The search starts at the parent, so a component on target itself is never returned; the
    // result is null if no ancestor has one.
    var parent = target.parent;

    while (parent != null)
    {
        var component = parent.gameObject.GetComponent<T>();
        if (component != null)
        {
            return component;
        }

        parent = parent.parent;
    }

    return null;
}

static public T FindChild<T>(Transform transform, string name) where T : class
{
    // Find takes a child name or a slash-separated path and returns null when nothing matches, in
    // which case the next call throws, so the child must exist.
    var childTransform = transform.Find(name);
    var component = childTransform.GetComponent<T>();
    return component;
}

static public GameObject CreateEmptyObject(string name, GameObject gobj)
{
    return CreateEmptyObject(name, gobj.transform);
}

/// <summary>
/// If parent is null, this creates an object with no parent in the current scene
/// </summary>
static public GameObject CreateEmptyObject(string name, Transform parent)
{
    var obj = new GameObject(name);

    if (parent != null)
    {
        // Assigning the parent keeps the world position, so the local position is reset afterwards
        // to sit on the parent's origin. Setting eulerAngles zeroes the world rotation, not the
        // rotation relative to the parent.
        obj.transform.parent = parent;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.eulerAngles = Vector3.zero;
    }

    return obj;
}

static public T CreateObjectWithComponent<T>(string name, Transform parent = null) where T : Component
{
    var go = CreateEmptyObject(name, parent);
    go.AddComponent<T>();
    return go.GetComponent<T>();
}

//
// Iterate over the child transform heirarchy of parent and destroy the
// corresponding game object for each child transform
//
static public void DestroyAllChildren(Transform parent, bool destroyImmediate = false)
{
    // The children are copied into a list first so that destroying them does not change the
    // hierarchy being iterated. Destroy defers removal to the end of the frame, while
    // DestroyImmediate removes each child at once.
    var list = new System.Collections.Generic.List<GameObject>(parent.childCount);

    foreach (Transform child in parent)
    {
        list.Add(child.gameObject);
    }

    if (destroyImmediate)
    {        
        foreach (var child in list)
        {
            GameObject.DestroyImmediate(child);
        }
    }
    else
    {
        foreach (var child in list)
        {
            GameObject.Destroy(child);
        }
    }
}
}
}
