/*
 * Animation key holding one TransformationQuaternionScale at its Time.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class KeyQuaternionPositionScale : KeyBase
  {
    [ProtoMember(1)]
    public TransformationQuaternionScale Transformation { get; set; }
  }
}
