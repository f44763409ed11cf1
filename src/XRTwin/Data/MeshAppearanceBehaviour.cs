/*
 * Records the colors of an entity's mesh materials together with a shader type, so appearance can
 * be serialized and copied. Init reads one color per shared material, but only after checking that
 * the renderer exists and has a usable first material, and it logs an error otherwise. Only the
 * colors carry a binary field index, while the shader type is only marked for Unity serialization.
 */
using System;
using System.Linq;
using UnityEngine;

namespace XRTwin.Data
{
    [Serializable]
    public class MeshAppearanceBehaviour : Behaviour
    {
        public enum ShaderType
        {
            NONE = 0,
            TEXTURE,
            COLOR,
            TEXTURE_COLOR
        }

        [SerializeField, BinaryField(2)]
        private Color[] m_colors;
        [SerializeField]
        private ShaderType m_shaderType;

        public Color[] Colors
        {
            get => m_colors;
            set => m_colors = value;
        }

        public ShaderType CurrentShaderType
        {
            get => m_shaderType;
        }

        #region Constructor methods
        public MeshAppearanceBehaviour(Feature p_feature) : base(p_feature)
        {
            // A new instance starts with no colors and the COLOR shader type.
            this.m_colors = new Color[0];
            m_shaderType = ShaderType.COLOR;
        }

        public MeshAppearanceBehaviour(MeshAppearanceBehaviour p_behaviour) : base(p_behaviour)
        {
            // Unlike Copy, this assigns the source's array itself, so both instances share one
            // color array.
            Colors = p_behaviour.m_colors;
            m_shaderType = p_behaviour.m_shaderType;
        }
        #endregion

        #region Override methods
        public override void Init(SceneEntity p_entity)
        {
            //Init data only when there is a game object
            if (p_entity.ScenePart != null)
            {
                MeshRenderer mesh = p_entity.ScenePart.GetComponent<MeshRenderer>();
                if (IsMeshRendererValid(p_entity, mesh))
                {
                    // Example: a renderer with three shared materials yields a three-entry array
                    // in material order.
                    this.m_colors = mesh.sharedMaterials.Select(p_material => p_material.color).ToArray();
                }
            }
        }
        #endregion

        #region Methods
        public void SetShaderType(ShaderType p_shaderType)
        {
            this.m_shaderType = p_shaderType;
        }

        /// <summary>
        /// The index must lie within Colors. The entry is replaced in place, and any instance
        /// sharing this array sees the change.
        /// </summary>
        public void UpdateInitialColor(int p_index, Color p_color)
        {
            Colors[p_index] = p_color;
        }
        #endregion

        #region Override Methods
        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not MeshAppearanceBehaviour l_behaviour)
            {
                return;
            }

            // ToArray gives this instance its own color array.
            this.m_colors = l_behaviour.m_colors.ToArray();
            this.m_shaderType = l_behaviour.m_shaderType;
        }

        public override Behaviour Clone()
        {
            MeshAppearanceBehaviour l_behaviour = new MeshAppearanceBehaviour(this.Feature);
            l_behaviour.Copy(this);

            return l_behaviour;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns false after logging an error when the renderer is missing, has no shared
        /// materials, or has a null first material. The log entry is tied to the entity's scene
        /// object.
        /// </summary>
        bool IsMeshRendererValid(SceneEntity p_entity, MeshRenderer p_meshRenderer)
        {
            if (p_meshRenderer == null)
            {
                Debug.LogError("[" + this.GetType().Name + "] No mesh renderer on " + p_entity.Name + " entity (gameobject : " + p_entity.ScenePart.name + ")", p_entity.ScenePart);
                return false;
            }

            if(p_meshRenderer.sharedMaterials.Length == 0)
            {
                Debug.LogError("[" + this.GetType().Name + "] l_mesh.sharedMaterials.Length == 0 on " + p_entity.Name + " entity (gameobject : " + p_entity.ScenePart.name + ")", p_entity.ScenePart);
                return false;
            }

            if (p_meshRenderer.sharedMaterials[0] == null)
            {
                Debug.LogError("[" + this.GetType().Name + "] l_mesh.sharedMaterials[0] == null on " + p_entity.Name + " entity (gameobject : " + p_entity.ScenePart.name + ")", p_entity.ScenePart);
                return false;
            }

            return true;
        }
        #endregion
    }
}
