/*
 * Holds a beam's node positions, reference positions and velocities as three lists, with
 * value-style equality for comparing states.
 */
using System.Linq;
using xde.unity.math;

namespace xde_types.core
{
public class beam_state_complete
{
    public XSMList<Displacementd> positions;
    public XSMList<Displacementd> ref_positions;
    public XSMList<Twist> velocities;

    /// <summary>
    /// Compares the three lists element by element. Each list must be non-null on both sides, since
    /// SequenceEqual throws ArgumentNullException on a null sequence.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is beam_state_complete
                        && positions.SequenceEqual(((beam_state_complete) obj).positions)
                        && ref_positions.SequenceEqual(((beam_state_complete) obj).ref_positions)
                        && velocities.SequenceEqual(((beam_state_complete) obj).velocities);
    }

    public override int GetHashCode()
    {
        return 0 ^ positions.GetHashCode() ^ ref_positions.GetHashCode() ^ velocities.GetHashCode();
    }

    /// <summary>
    /// Two null operands are equal and a single null operand is not. Otherwise the three list
    /// fields are compared pairwise with ==.
    /// </summary>
    public static bool operator==(beam_state_complete l, beam_state_complete r)
    {
        if ((object) l == null)
            return (object) r == null;
        if ((object) r == null)
            return false;
        return true
                        && (l.positions ==  r.positions)
                        && (l.ref_positions ==  r.ref_positions)
                        && (l.velocities ==  r.velocities)
                         ;
    }

    public static bool operator!=(beam_state_complete l, beam_state_complete r)
    {
        return !(l == r);
    }
}
} // namespace xde_types.core
