/*
 * Keeps released instances of T on a stack and hands them back out last-in first-out, building a
 * new T only when the stack is empty; the optional reset action runs on reused objects and the
 * init action only on newly built ones.
 */
using System;
using System.Collections.Generic;

namespace almedor.serialization
{
    public class ObjectPool<T> where T : class, new()
    {
        Stack<T> m_data;
        Action<T> m_resetAction;
        Action<T> m_initAction;
        public ObjectPool(int initial_size = 0, Action<T> resetAction = null, Action<T> initAction = null)
        {
            // initial_size only sets the stack's starting capacity; no objects are created up
            // front.
            m_data = new Stack<T>(initial_size);
            m_resetAction = resetAction;
            m_initAction = initAction;
        }
        public T getObject()
        {
            if (m_data.Count > 0)
            {
                var o = m_data.Pop();
                if (m_resetAction != null)
                    m_resetAction(o);

                return o;
            }
            var result = new T();
            if (m_initAction != null)
                m_initAction(result);
            return result;
        }

        public void releaseObject(T t)
        {
            // There is no duplicate check, so releasing one instance twice lets two later
            // getObject calls return that same object.
            m_data.Push(t);
        }
    }
}
