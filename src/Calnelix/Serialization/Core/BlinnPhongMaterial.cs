/*
 * Protobuf contract for a material with four colors and a shininess value. Only DiffuseColor and
 * Shininess are marked required, so protobuf-net writes them even when they hold default values.
 * CopyFrom assigns all five values from another material of the same class.
 */
namespace Calnelix.Serialization.Core
{
    [ProtoBuf.ProtoContract]
    public class BlinnPhongMaterial : MaterialBase
    {
        [ProtoBuf.ProtoMember(1)]
        public Color AmbientColor { get; set; }

        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public Color DiffuseColor { get; set; }

        [ProtoBuf.ProtoMember(3)]
        public Color SpecularColor { get; set; }

        [ProtoBuf.ProtoMember(4)]
        public Color EmissiveColor { get; set; }

        [ProtoBuf.ProtoMember(5, IsRequired = true)]
        public float Shininess { get; set; }

        public override void CopyFrom(MaterialBase src)
        {
            // If the source is null or any other MaterialBase type, the cast gives null and the
            // call leaves this material unchanged.
            var blinnPhongMaterial = src as BlinnPhongMaterial;
            if (blinnPhongMaterial != null)
            {
                this.AmbientColor = blinnPhongMaterial.AmbientColor;
                this.DiffuseColor = blinnPhongMaterial.DiffuseColor;
                this.SpecularColor = blinnPhongMaterial.SpecularColor;
                this.EmissiveColor = blinnPhongMaterial.EmissiveColor;
                this.Shininess = blinnPhongMaterial.Shininess;
            }
        }
    }
}
