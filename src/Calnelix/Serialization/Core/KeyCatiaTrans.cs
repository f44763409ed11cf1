/*
 * Animation key pairing a TransformationCatia with a Position used as scale.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class KeyCatiaTrans : KeyBase
  {
    [ProtoMember(1)]
    public TransformationCatia Trans { get; set; }

    [ProtoMember(2)]
    public Position Scale { get; set; }
  }
}
