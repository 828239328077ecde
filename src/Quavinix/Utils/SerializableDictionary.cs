using UnityEngine;
using System;
using System.Collections.Generic;

namespace Quavinix
{
/// <summary>
/// Keys and values live in two parallel lists, so Unity can serialize them. Index i of _keys
/// belongs with index i of _values, and every lookup is a linear search.
/// </summary>
[Serializable]
public class SerializableDictionary<K, V>
{
[SerializeField]
private List<K> _keys = new List<K>();

[SerializeField]
private List<V> _values = new List<V>();

/// <summary>
/// These return the live lists. Changing one without the other breaks the pairing.
/// </summary>
public List<K> Keys   { get { return _keys; } }
public List<V> Values { get { return _values; } }

/// <summary>
/// A duplicate key is ignored and the first value is kept.
/// </summary>
public void Add(K key, V value)
{
    if (_keys.Contains(key))
    {
        // Key already exists, so it is left unchanged
        return;
    }

    _keys.Add(key);
    _values.Add(value);
}

public void Remove(K key)
{
    if (!_keys.Contains(key))
    {
        // No key in here, so we don't need to do anything
        return;
    }

    int index = _keys.IndexOf(key);

    _keys.RemoveAt(index);
    _values.RemoveAt(index);
}

public void Clear()
{
    _keys.Clear();
    _values.Clear();
}

public V this[K key]
{
    get
    {
        // A missing key returns default(V), which cannot be told apart from a stored default
        // value.
        if (!_keys.Contains(key))
        {
            // Key doesn't exist!
            return default(V);
        }

        int index = _keys.IndexOf(key);

        return _values[index];
    }
    // The setter never adds a key; use Add for new keys.
    set
    {
        if (!_keys.Contains(key))
        {
            // Key doesn't exist, so nothing is set
            return;
        }

        int index = _keys.IndexOf(key);

        _values[index] = value;
    }
}

public bool TryGetValue(K key, out V value)
{
    if (!_keys.Contains(key))
    {
        value = default(V);
        return false;
    }

    int index = _keys.IndexOf(key);

    value = _values[index];
    return true;
}
}
}
