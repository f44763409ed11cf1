using ProtoBuf;
using System;

namespace Calnelix.Serialization.Core
{
  /// <summary>
  /// The base class for all the materials. Two kind of material exist:
  /// - unlit (no lighting applied so the pixel colors are only defined by this material no matter what is the light position)
  /// - lit: material colors are mixed with the scene lights.
  /// </summary>
  [ProtoContract]
  [ProtoInclude(11, typeof(StandardLightenedMaterial))]
  [ProtoInclude(12, typeof(OcclusionMaterial))]
  [ProtoInclude(13, typeof(TextureMaterial))]
  [ProtoInclude(14, typeof(BlinnPhongMaterial))]
  public class MaterialBase
  {
    [ProtoMember(1, IsRequired = true)]
    public Guid MaterialId { get; set; }

    /// <summary>
    /// Keeps the runtime type, so every material class needs a public parameterless constructor.
    /// </summary>
    public MaterialBase Clone()
    {
      var clone = (MaterialBase) Activator.CreateInstance(this.GetType());
      // No CopyFrom here copies MaterialId, so this new id survives.
      clone.MaterialId = Guid.NewGuid();
      clone.CopyFrom(this);

      return clone;
    }

    public virtual void CopyFrom(MaterialBase src) { }
  }
}
