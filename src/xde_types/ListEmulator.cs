/*
 * XSMList is a growable list that keeps a backing array plus a separate element count, grows the
 * array on Add, and hands out XSMlistEnum objects that walk only the first count slots. Each
 * enumerator keeps the array it was created with, so it does not see an array swapped in by a
 * later resize.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// You JUST can't make up an emulator for List<> that is efficient
// So just ditch the List completely

public class XSMList<T> : IEnumerable<T>
{
    private T[] m_data;
    private int size;

    public XSMList()
    {
        m_data = new T[0];
        size = 0;
    }

    public XSMList(int capacity)
    {
        m_data = new T[capacity];
        size = 0;
    }

    /// <summary>
    /// Returns the backing array itself, including slots past Count.
    /// </summary>
    public T[] Data
    {
        get
        {
            return m_data;
        }
    }

    public T[] ToArray()
    {
        T[] d = new T[size];
        for (int i = 0; i < size; i++)
        {
            d[i] = m_data[i];
        }
        return d;
    }

    public int Count
    {
        get
        {
            return size;
        }
        set
        {
            // Count can be set only within current capacity, and raising it exposes whatever those
            // slots already hold.
            if (value > Capacity)
            {
                throw new Exception("Count can't exceed capacity");
            }
            size = value;
        }
    }

    public int Capacity
    {
        get
        {
            return m_data.Length;
        }
        set
        {
            // Capacity only grows; smaller values are ignored.
            if (value > m_data.Length)
            {
                Resize(value);
            }
        }
    }

    /// <summary>
    /// Only the count is reset; old elements stay in the array.
    /// </summary>
    public void Clear()
    {
        size = 0;
    }

    public T this[int i]
    {
        get
        {
            // Bounds are checked against the array length, not Count.
            return m_data[i];
        }
        set
        {
            m_data[i] = value;
        }
    }

    public void Add(T t)
    {
        // Growth goes 0 to 8, then doubles: 8, 16, 32.
        if (size == Capacity)
        {
            if (size == 0)
            {
                Resize(8);
            }
            else
            {
                Resize(size * 2);
            }
        }
        m_data[size] = t;
        size++;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return GetEnumerator();
    }

    public XSMlistEnum<T> GetEnumerator()
    {
        return new XSMlistEnum<T>(m_data, size);
    }

    private void Resize(int nsize)
    {
        T[] d = new T[nsize];
        // Every old slot is copied, since callers always pass a larger size.
        for (int i = 0; i < m_data.Length; i++)
        {
            d[i] = m_data[i];
        }
        m_data = d;
    }
}

public class XSMlistEnum<T> : IEnumerator<T>
{
    public T[] _data;

    private int size;
    // Enumerators are positioned before the first element
    // until the first MoveNext() call.
    private int position = -1;

    public XSMlistEnum(T[] data, int count)
    {
        _data = data;
        size = count;
    }

    public bool MoveNext()
    {
        position++;
        return (position < size);
    }

    public void Reset()
    {
        position = -1;
    }

    public void Dispose() { }

    object IEnumerator.Current
    {
        get
        {
            return Current;
        }
    }

    public T Current
    {
        get
        {
            try
            {
                return _data[position];
            }
            catch (IndexOutOfRangeException)
            {
                // Reading before the first MoveNext (position -1) ends up here.
                throw new InvalidOperationException();
            }
        }
    }
}
