/*
 * Stack-based object pool: the constructor prebuilds capacity items, and Get reuses the most
 * recently released item or calls the factory when the stack is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimplePool<T> where T : class
{
    private readonly System.Func<T> factory;
    private readonly Stack<T> stack = new();
    public SimplePool(int capacity, System.Func<T> factory)
    {
        this.factory = factory;
        for (int i = 0; i < capacity; i++) stack.Push(factory());
    }
    public T Get() => stack.Count > 0 ? stack.Pop() : factory();
    public void Release(T obj) => stack.Push(obj);
}
