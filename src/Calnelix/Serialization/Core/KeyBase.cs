using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  /// <summary>
  /// Tags 10 to 13 must stay distinct from Time's field 1 and must not change once tracks are
  /// saved.
  /// </summary>
  [ProtoContract]
  [ProtoInclude(10, typeof(KeyAlpha))]
  [ProtoInclude(11, typeof(KeyColor))]
  [ProtoInclude(12, typeof(KeyQuaternionPositionScale))]
  [ProtoInclude(13, typeof(KeyCatiaTrans))]
  public class KeyBase
  {
    /// <summary>
    /// The time of the track Must not be equal for two keys
    /// </summary>
    [ProtoMember(1)]
    public float Time { get; set; }
  }
}
