/*
 * Base class for point cloud appearance components. It picks a shader by calling ShaderName, which
 * derived classes implement from the appearance mode and other settings, and it owns one material
 * built from that shader. A custom shader can take the place of the chosen one; this switches the
 * mode to Custom and locks it until the custom shader is unset, and the mode used before is
 * restored then. Derived classes implement UpdateMaterial to push their settings, and it runs from
 * Awake, Start and each shader change.
 */
using UnityEngine;

namespace cysario.unity
{
    public abstract class OctopclAbstractAppearance : MonoBehaviour
    {
        /* Appearance parameters {{{ */

        [SerializeField]
        [HideInInspector]
        protected Appearance _appearance = Appearance.Point;
        /// <summary>
        /// Writes are ignored while a custom shader holds the lock.
        /// </summary>
        [HideInInspector]
        public Appearance appearance {
            get {
                return _appearance;
            }
            set{
                if(!locked){
                    _appearance = value;
                }
            }
        }
        [HideInInspector]
        [SerializeField]
        public Colors colors = Colors.RGB;

        [SerializeField]
        [HideInInspector]
        protected Shader _shader = null;
        /// <summary>
        /// Calls Shader.Find again whenever the cached shader is null or its name differs from
        /// ShaderName(), so a change of mode or post-process swaps the shader on the next read.
        /// </summary>
        protected Shader shader
        {
            get
            {
                string name = ShaderName();
                if(_shader == null) {
                    _shader = Shader.Find(name);
                    return _shader;
                }
                if(_shader.name != name){ 
                    _shader = Shader.Find(name);
                    return _shader;
                }
                return _shader;
            }
        }
        /// <summary>
        /// Compares only the cached shader's name with ShaderName() and never calls Shader.Find. It
        /// returns false when nothing is cached.
        /// </summary>
        public bool validShader() {
            if(_shader == null) {
                return false;
            }
            if(_shader.name == ShaderName()) {
                return true;
            }
            return false;
        }

        [SerializeField]
        [HideInInspector]
        private bool _shader_locked = false;
        public bool locked {
            get {
                return _shader_locked;
            }
        }

        [SerializeField]
        [HideInInspector]
        private Appearance _shader_cache;

        [SerializeField]
        [HideInInspector]
        protected Material _material = null;
        /// <summary>
        /// Created on first access from the current shader and then kept, so later shader changes
        /// have to be assigned to material.shader.
        /// </summary>
        public Material material
        {
            get {
                if (_material == null)
                {
                    _material = new Material(shader);
                    _material.name = "pc_material";
                }
                return _material;
            }
        }

        [SerializeField]
        [HideInInspector]
        public PostProcess postProcess;

        /* End appearance parameters }}} */


        public virtual void setCustomShader(Shader custom_shader) {
            // The previous mode is saved only when it is not already Custom, so calling this twice
            // still lets unsetCustomShader return to the real mode. _appearance is written
            // directly because the public setter would be blocked by the lock.
            _shader = custom_shader;
            material.shader =_shader;
            if(appearance != Appearance.Custom) {
                _shader_cache = appearance;
            }
            _appearance  = Appearance.Custom;
            _shader_locked = true;
            UpdateMaterial();
        }
        public void unsetCustomShader() {
            // The cached mode is restored only if the mode is still Custom.
            if(_appearance == Appearance.Custom) {
                _appearance = _shader_cache;
            }
            _shader_locked = false;
            UpdateMaterial();
        }

        public abstract bool IsSupported(Appearance app);
        protected abstract string ShaderName();

        protected virtual void Awake()
        {
            material.shader = shader;
            UpdateMaterial();
        }

        void Start()
        {
            UpdateMaterial();
        }
        public abstract void UpdateMaterial();
    }
}
