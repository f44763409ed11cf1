/*
 * Equality comparers for tracks. Two tracks are equal when their key lists have the same length
 * and their keys are equal one by one in order. Each hash code is the XOR of the keys' hash codes.
 * TrackBaseComparer checks only TrackAlpha and TrackColor and returns false for any other type.
 * The two typed comparers apply the same rule to a single track type.
 */
using Calnelix.Serialization.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calnelix.Serialization.Tools
{
    public class TrackBaseComparer : IEqualityComparer<TrackBase>
    {
        public bool Equals(TrackBase x, TrackBase y)
        {
            // The runtime types must match exactly. A subclass instance and a base instance are
            // unequal even when their keys match.
            if (x.GetType() == y.GetType())
            {
                if (x is TrackAlpha && y is TrackAlpha)
                {
                    var tx = x as TrackAlpha;
                    var ty = y as TrackAlpha;
                    // If either Keys list is null or the counts differ, control falls through to
                    // the final return false.
                    if(tx.Keys!=null && ty.Keys!=null && tx.Keys.Count == ty.Keys.Count)
                    {
                        for (int i = 0; i < tx.Keys.Count; i++)
                        {
                            // Keys are compared by position using their own Equals, so the same
                            // keys in a different order make the tracks unequal.
                            if (!tx.Keys[i].Equals(ty.Keys[i]))
                                return false;
                        }
                        return true;
                    }
                }
                else if (x is TrackColor && y is TrackColor)
                {
                    var tx = x as TrackColor;
                    var ty = y as TrackColor;
                    if (tx.Keys != null && ty.Keys != null && tx.Keys.Count == ty.Keys.Count)
                    {
                        for (int i = 0; i < tx.Keys.Count; i++)
                        {
                            if (!tx.Keys[i].Equals(ty.Keys[i]))
                                return false;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        public int GetHashCode(TrackBase obj)
        {
            int code = 0;

            // Any TrackBase subtype other than these two hashes to 0.
            if (obj is TrackAlpha)
            {
                // XOR ignores order, and equal hashes cancel out. For example, key hashes 5 and 3
                // give 6 in either order, and [k, k] gives 0. Such collisions are allowed, because
                // Equals still tells the tracks apart.
                foreach (var k in (obj as TrackAlpha).Keys)
                    code ^= k.GetHashCode();
            }
            else if (obj is TrackColor)
            {
                foreach (var k in (obj as TrackColor).Keys)
                    code ^= k.GetHashCode();
            }

            return code;
        }


    }


    public class TrackAlphaComparer : IEqualityComparer<TrackAlpha>
    {

        public bool Equals(TrackAlpha a, TrackAlpha b)
        {
            // The counts are compared first, so indexing b.Keys[i] stays within range.
            if (a.Keys.Count == b.Keys.Count)
            {
                for (int i = 0; i < a.Keys.Count; i++)
                {
                    if (!a.Keys[i].Equals(b.Keys[i]))
                        return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(TrackAlpha obj)
        {
            int code = 0;

            // An empty key list hashes to 0.
            foreach (KeyAlpha k in obj.Keys)
                code ^= k.GetHashCode();

            return code;
        }
        
    }
    
    /// <summary>
    /// Applies the same count check, ordered key comparison and XOR hash as TrackAlphaComparer,
    /// with TrackColor and KeyColor.
    /// </summary>
    public class TrackColorComparer : IEqualityComparer<TrackColor>
    {

        public bool Equals(TrackColor a, TrackColor b)
        {
            if (a.Keys.Count == b.Keys.Count)
            {
                for (int i = 0; i < a.Keys.Count; i++)
                {
                    if (!a.Keys[i].Equals(b.Keys[i]))
                        return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(TrackColor obj)
        {
            int code = 0;

            foreach (KeyColor k in obj.Keys)
                code ^= k.GetHashCode();

            return code;
        }

    }
}
