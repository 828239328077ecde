/*
 * Loads an asset from a Resources path once at construction and clones it on demand, optionally
 * returning a component from the cloned GameObject.
 */
using UnityEngine;

namespace Quavinix
{
public class PrefabObject<T> where T : Object
{
public string Path;
public T      Prefab;

public PrefabObject(string path)
{
    Path   = path;
    Prefab = Resources.Load(path) as T;
}

~PrefabObject()
{
    Prefab = null;
}

public T Create()
{
    return Object.Instantiate<T>(Prefab);
}

public TComponent Create<TComponent>() where TComponent : Component
{
    T obj = Create();
    GameObject go = obj as GameObject;
    return go.GetComponent<TComponent>();
}
}
}
