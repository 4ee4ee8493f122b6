/*
 * Hands out reusable objects and creates new ones only when none are free. Two parallel lists hold
 * each object and its free flag. GetObject takes the first free entry or adds a new one already
 * marked in use. FreeObject marks one object free again and FreeAllObjects marks them all free.
 * The pool never shrinks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ObjectPool<T> {

    List<T> _objects;
    List<bool> _objectFree;

    Func<T> _objectGenerator;

    /// <summary>
    /// count objects are created up front and marked free.
    /// </summary>
    public ObjectPool(Func<T> objectGenerator, int count=0) {
        if (objectGenerator == null) {
                throw new ArgumentNullException("objectGenerator");
            }
        _objects = new List<T>();
        _objectFree = new List<bool>();
        _objectGenerator = objectGenerator;

        for (int i=0; i < count; i++) {
            _objects.Add(_objectGenerator());
            _objectFree.Add(true);
        }
    }

    public T GetObject() {
        for (int i=0; i < _objects.Count; i++) {
            if (_objectFree[i]) {
                _objectFree[i] = false;
                return _objects[i];
            }
        }

        Debug.Log("instantiating new object");
        T tmp = _objectGenerator();
        _objects.Add(tmp);
        _objectFree.Add(false);

        return tmp;
    }

    public void FreeObject(T item) {
        for (int i=0; i < _objects.Count; i++) {
            // Matched by reference identity; an item the pool does not hold is ignored.
            if (ReferenceEquals(_objects[i],item)) {
                _objectFree[i] = true;
                return;
            }
        }
        return;
    }

    public void FreeAllObjects() {
        for (int i=0; i < _objects.Count; i++) {
            _objectFree[i] = true;
        }
    }
}
