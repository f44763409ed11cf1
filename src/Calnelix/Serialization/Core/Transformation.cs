/*
 * Protobuf transformation hierarchy. The abstract TransformationBase dispatches by include tags
 * 2000 to 2002 to a quaternion-with-scale form, a position-plus-quaternion form, or a composite of
 * three quaternion transformations.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  [ProtoInclude(2000,typeof(TransformationQuaternionScale))]
  [ProtoInclude(2001,typeof(TransformationQuaternion))]
  [ProtoInclude(2002, typeof(TransformationCatia))]
  public abstract class TransformationBase
  {
  }

  [ProtoContract]
  public class TransformationCatia : TransformationBase
  {
    [ProtoMember(1)]
    public TransformationQuaternion P0_H_P { get; set; }
    [ProtoMember(2)]
    public TransformationQuaternion P1_H_P { get; set; }
    [ProtoMember(3)]
    public TransformationQuaternion F_H_Piv { get; set; }
  }

  [ProtoContract]
  public class TransformationQuaternion : TransformationBase
  {
    /// <summary>
    /// Defaults are the position (0, 0, 0) and the quaternion (0, 0, 0, 1), so a new instance
    /// carries no translation.
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    public Position Position { get; set; } = new Position(0, 0, 0);

    [ProtoMember(2, IsRequired = true)]
    public Quaternion Quaternion { get; set; } = new Quaternion(0, 0, 0, 1);

    /// <summary>
    /// Prints '[(position),(quaternion)]' using each part's own ToString.
    /// </summary>
    public override string ToString() { return string.Format("[({0}),({1})]", Position, Quaternion); }
  }
}
