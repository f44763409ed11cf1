/*
 * Holds the pose, tip radius and per-phalanx lengths and angles of one finger, and gives it value
 * equality. Equals, GetHashCode and == all read the same four fields, so two instances with
 * matching fields are equal and hash alike.
 */
using xde.unity.math;

namespace xde_types
{
public class art_finger_data {
  public Displacement position;
  public float tip_radius;
  public vector_float phalanx_length;
  public vector_float phalanx_angle;
  /// <summary>
  /// Compares field by field with each member's Equals. tip_radius is a float, so its null test is
  /// always false and float.Equals decides.
  /// </summary>
  public override bool Equals(object other)
  {
    art_finger_data r = other as art_finger_data;
    return r != null &&
    (position==null?r.position==null:position.Equals(r.position)) &&
    (tip_radius==null?r.tip_radius==null:tip_radius.Equals(r.tip_radius)) &&
    (phalanx_length==null?r.phalanx_length==null:phalanx_length.Equals(r.phalanx_length)) &&
    (phalanx_angle==null?r.phalanx_angle==null:phalanx_angle.Equals(r.phalanx_angle));
  }

  public override int GetHashCode()
  {
    return 0
        ^ (position==null?0:position.GetHashCode())
        ^ (tip_radius==null?0:tip_radius.GetHashCode())
        ^ (phalanx_length==null?0:phalanx_length.GetHashCode())
        ^ (phalanx_angle==null?0:phalanx_angle.GetHashCode())
            ;
  }

  /// <summary>
  /// Uses each member's own == rather than Equals, so a member type without an == overload is
  /// compared by reference here.
  /// </summary>
  public static bool operator==(art_finger_data l,art_finger_data r)
        {
            if (((object)l == null)) { return ((object)r == null); }
            if (((object)r == null)) { return false; }
            return 1!=0
     && ((l.position==null) && (r.position==null) || (l.position!=null) && (r.position!=null) && l.position==r.position)
     && ((l.tip_radius==null) && (r.tip_radius==null) || (l.tip_radius!=null) && (r.tip_radius!=null) && l.tip_radius==r.tip_radius)
     && ((l.phalanx_length==null) && (r.phalanx_length==null) || (l.phalanx_length!=null) && (r.phalanx_length!=null) && l.phalanx_length==r.phalanx_length)
     && ((l.phalanx_angle==null) && (r.phalanx_angle==null) || (l.phalanx_angle!=null) && (r.phalanx_angle!=null) && l.phalanx_angle==r.phalanx_angle)
            ;
        }
  public static bool operator!=(art_finger_data l,art_finger_data r)
        {
            return !(l==r);
        }

}
}
