using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  /// <summary>
  /// This kind of material does not display anything but the zbuffer is written like expected.
  /// That allows in some special case to "hide" part of the model
  /// </summary>
  public class OcclusionMaterial : MaterialBase
  {
    /// <summary>
    /// There are no fields of its own, so there is nothing to copy.
    /// </summary>
    public override void CopyFrom(MaterialBase src) {}
  }
}
