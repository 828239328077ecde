/*
 * Recycles T instances on a stack: Request pops one or creates a new one when the stack is empty,
 * and Return pushes items back without checks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Quavinix
{
public class SimpleObjectPool<T> where T : class, new()
{
private Stack<T> _pool;

public SimpleObjectPool(int initialCapacity = 0)
{
    _pool = new Stack<T>(initialCapacity);
}

public T Request()
{
    if (_pool.Count > 0)
    {
        return _pool.Pop();
    }

    return new T();
}

public void Return(T item)
{
    _pool.Push(item);
}
}
}
