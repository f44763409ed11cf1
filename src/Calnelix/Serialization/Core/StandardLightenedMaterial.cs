/*
 * Lit material with color, shininess and emission, and the protobuf base for GenericShaderMaterial
 * through include tag 10. CopyFrom copies these three values from another lit material.
 */
using ProtoBuf;


namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  [ProtoInclude(10, typeof(GenericShaderMaterial))]
  public class StandardLightenedMaterial : MaterialBase
  {
    [ProtoMember(1)]
    public Color Color { get; set; }

    [ProtoMember(2)]
    public float Shininess { get; set; }

    [ProtoMember(3)]
    public float Emission { get; set; }

    public override void CopyFrom(MaterialBase src)
    {
      if (src is StandardLightenedMaterial standardLightenedMaterial)
      {
        // Color is a class, so the copy shares the source's Color instance, and changing its
        // channels affects both materials.
        this.Color = standardLightenedMaterial.Color;
        this.Emission = standardLightenedMaterial.Emission;
        this.Shininess = standardLightenedMaterial.Shininess;
      }
    }
  }
}
