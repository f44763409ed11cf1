/*
 * Lit material that adds an integer MaterialType to StandardLightenedMaterial. CopyFrom copies the
 * base lit fields first, then MaterialType when the source is also a GenericShaderMaterial.
 */
using ProtoBuf;


namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class GenericShaderMaterial : StandardLightenedMaterial
  {
    [ProtoMember(1)]
    public int MaterialType { get; set; }

    public override void CopyFrom(MaterialBase src)
    {
      base.CopyFrom(src);
      var genericShaderMaterial = src as GenericShaderMaterial;
      if (genericShaderMaterial != null)
        this.MaterialType = genericShaderMaterial.MaterialType;
    }
  }
}
