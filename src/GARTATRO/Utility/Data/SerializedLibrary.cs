/*
 * Wrapper that gives JsonUtility an object with a list field, because JsonUtility cannot serialize
 * a bare list.
 */
using System.Collections.Generic;
using System;

namespace GARTATRO.Utility.Data
{
	[Serializable]
    public class SerializedLibrary<T>
    {
        public List<T> contents;

        public SerializedLibrary()
        {
            contents = new List<T>();
        }
    }
}
