using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  /// <summary>
  /// Fields 1 to 5 live in TextureMaterial's own sub-message, tagged 13 under MaterialBase.
  /// </summary>
  [ProtoContract]
  public class TextureMaterial : MaterialBase
  {
    /// <summary>
    /// The path of the map. For the moment only local file is supported
    /// </summary>
    [ProtoMember(1, IsRequired = true)] public string TextureMapPath { get; set; } = "";

    /// <summary>
    /// The ratio of Width on Height of the texture. The texture is always "covering" the object (the image is cropped instead of resized)
    /// </summary>
    [ProtoMember(2)] public float TextureUVRatio { get; set; } = 1.0f;

    /// <summary>
    /// A global scale on UV when mapping the image
    /// </summary>
    [ProtoMember(3)] public float TextureUVScale { get; set; } = 1.0f;

    /// <summary>
    /// Defines the transparency color of the texture
    /// -1:Black; 1:White, 0:None
    /// </summary>
    [ProtoMember(4)] public int TextureTransparency { get; set; }

    /// <summary>
    /// Defines the opacity of the texture, between 0 and 1. 1 is fully opaque, 0 is transparent
    /// </summary>
    [ProtoMember(5)] public float TextureOpacity { get; set; } = 1.0f;

    /// <summary>
    /// Copies all five texture fields but not MaterialId, so Clone keeps its fresh id.
    /// </summary>
    public override void CopyFrom(MaterialBase src)
    {
      var textureMaterial = src as TextureMaterial;
      this.TextureMapPath = textureMaterial.TextureMapPath;
      this.TextureUVScale = textureMaterial.TextureUVScale;
      this.TextureUVRatio = textureMaterial.TextureUVRatio;
      this.TextureTransparency = textureMaterial.TextureTransparency;
      this.TextureOpacity = textureMaterial.TextureOpacity;
    }
  }
}
