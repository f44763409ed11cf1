/*
 * Holds a list of Unity Vector3 positions and gives it value equality together with an
 * order-sensitive hash that matches it.
 */
using System;
using System.Linq;
using xde_types;
using almedor.serialization.msgpack;
using UnityEngine;

namespace xde_types
{
    public class vector_vector3f
{
    public XSMList<Vector3> positions;

    public override bool Equals(object x)
    {
        // Compares element by element with Vector3.Equals, which is exact per component, as == below
        // does.
        return x is vector_vector3f && positions.SequenceEqual(((vector_vector3f)x).positions);
    }
    public override int GetHashCode()
    {
        // Folds the element hashes in order, starting from seed 17 with multiplier 31, so equal
        // sequences hash alike; an empty list hashes to 17.
        return 0 
            ^ positions.Aggregate(17, (h, p) => h * 31 + p.GetHashCode());
    }
    public static bool operator==(vector_vector3f l, vector_vector3f r)
    {  
        if(l is null) return r is null;
        if(r is null) return false;
        // The lists are equal when they are the same reference, including both null, or when both
        // are non-null with equal elements in order; exactly one null list gives false.
        return true
            && (l.positions == r.positions || l.positions != null && r.positions != null && l.positions.SequenceEqual(r.positions));
    }
    public static bool operator!=(vector_vector3f l, vector_vector3f r)
    {  
        return !(l == r);
    }
}
}
