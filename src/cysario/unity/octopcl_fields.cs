using System;
using UnityEngine;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
    // Class to define a color position
    [Serializable]
    public class ColorPos
    {
        /// <summary>
        /// Color to be used relatively to the position within the colormap (lut).
        /// </summary>
        public Color color;

        /// <summary>
        /// The position within the color map (lut).
        /// </summary>
        public float position;
    }
    
    /// <summary>
    /// Helper for fields management.
    /// This helper keeps the current distance/intensity range.
    /// </summary>
    [ExecuteInEditMode]
    public class OctopclFields : MonoBehaviour
    {
        /// <summary>
        /// Tested fields (Color, scalar, normal).
        /// </summary>
        [HideInInspector]
        public Field[] _supported_fields = {Field.Color, Field.Scalar, Field.Normal, Field.Distance, Field.Ambient};

        /// <summary>
        /// Current selected fields.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private bool[] _available_fields = {true, true, false, false, false};

        /// <summary>
        /// Currently displayed field; defaults to Color and is restored to Color by resetFields.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private Field _field = Field.Color;

        /// <summary>
        /// The maximum distance to use when importing distance.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        public float _max_distance = 1;

        [SerializeField]
        [HideInInspector]
        public float _max_scalar = 1;

        [SerializeField]
        [HideInInspector]
        public float _min_distance = 0;
        
        /// <summary>
        /// Order matters: ColorMapIndex returns positions in this array, and -1 for a colormap not
        /// listed.
        /// </summary>
        [HideInInspector]
        public COLORMAP[] _supported_colormaps = new COLORMAP[]{COLORMAP.BGYR, COLORMAP.GREY, COLORMAP.VIRIDIS, COLORMAP.MAGMA, COLORMAP.PLASMA, COLORMAP.INFERNO, COLORMAP.RYGB, COLORMAP.THRESHOLD, COLORMAP.CUSTOM};

        /// <summary>
        /// The current rendering colormap (only used for distance)
        /// </summary>
        [SerializeField]
        [HideInInspector]
        public COLORMAP _colormap;

        /// <summary>
        /// A shader to be used to get threshold color mode.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private Shader _shader;

        [SerializeField]
        [HideInInspector]
        public float _min_scalar = 0;

        /// <summary>
        /// The min/max pair is shared with the distance removal, which crops by the same range.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        public bool _limited_colormap = false; //if true: takes smallest distance to max/min, if false: uses max & min set only

        [SerializeField]
        [HideInInspector]
        public int _nbColorPositions = 0;

        [SerializeField]
        [HideInInspector]
        public ColorPos[] _colorPosition;

        [SerializeField]
        [HideInInspector]
        public bool _firstTimeInit = true;

        /// <summary>
        /// Only stores the value; the rendering changes only when one of the Show methods is
        /// called.
        /// </summary>
        [HideInInspector]
        public Field field
        {
            get
            {
                return _field;
            }
            set
            {
                _field = value;
            }
        }

        /// <summary>
        /// Lazily looked up once and cached; every colour space branch currently resolves the same
        /// shader name.
        /// </summary>
        private Shader shader
        {
            get
            {
                if (_shader == null)
                {
                    // build custom shader
                    switch (QualitySettings.activeColorSpace)
                    {
                        case ColorSpace.Linear:
                        {
                            _shader = Shader.Find("Custom/VertexColorAlpha");
                            break;
                        }
                        case ColorSpace.Gamma:
                        {
                            _shader = Shader.Find("Custom/VertexColorAlpha");
                            break;
                        }
                        default:
                        {
                            _shader = Shader.Find("Custom/VertexColorAlpha");
                            break;
                        }
                    }

                }
                return _shader;
            }
        }

        /// <summary>
        /// The current LuT.
        /// </summary>
        [HideInInspector]
        public COLORMAP colormap
        {
            get
            {
                return _colormap;
            }
            set
            {
                _colormap = value;
            }
        }
        
        /// <summary>
        /// Queries the index of a field.
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public int FieldIndex(Field f)
        {
            // Returns -1 for a field not in _supported_fields, so the availability accessors then
            // throw IndexOutOfRangeException.
            return Array.FindIndex(_supported_fields, w => w == f);
        }

        /// <summary>
        /// Modifies the availability of a given field.
        /// </summary>
        /// <param name="f"></param>
        /// <param name="available"></param>
        public void SetFieldAvailable(Field f, bool available)
        {
            // _available_fields is indexed in parallel with _supported_fields, so both arrays must
            // keep the same length and order.
            _available_fields[FieldIndex(f)] = available;
        }

        /// <summary>
        /// Queries the availability of a given field.
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public bool IsFieldAvailable(Field f)
        {
            return _available_fields[FieldIndex(f)];
        }

        /// <summary>
        /// Queries the available LuT.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public int ColorMapIndex(COLORMAP c)
        {
            return Array.FindIndex(_supported_colormaps, w => w == c);
        }

        /// <summary>
        /// Updates the current rendering to use colors.
        /// </summary>
        public void ShowColors()
        {
            // Normal mode is switched off first so the material keyword does not override the
            // colour data being reloaded.
            unshowNormals();

            var ptm = GetComponent<OctopclPointCloud>();
            if (ptm != null)
            {
                ptm.GetColors(Field.Color);
            }

            var otm = GetComponent<OctopclTree>();
            if (otm != null)
            {
                otm.GetColors(Field.Color);
            }
            
            var otmS = GetComponent<OctopclTreeServer>();
            // Initialize must succeed before the server reloads; the reload picks up the new
            // display settings.
            if (otmS != null && otmS.Initialize())
            {
                otmS.LoadFile();
            }
        }
        
        /// <summary>
        /// Updates the current rendering to use normals.
        /// </summary>
        public void ShowNormals()
        {
            // The material is refreshed before the keyword is set, otherwise the keyword could be
            // applied to a material that is then replaced.
            GetComponent<OctopclAbstractAppearance>().UpdateMaterial();
            GetComponent<OctopclAbstractAppearance>().material.EnableKeyword("OCTOPCL_NORMAL");
        }

        /// <summary>
        /// Updates the current rendering to use distance.
        /// </summary>
        public void ShowDistanceColors()
        {
            unshowNormals();

            var l = GetComponent<OctopclAppearance>();
            if (l)
            {
                // Only the threshold colormap needs the custom shader; any other colormap restores
                // the default so switching back works.
                if (colormap == COLORMAP.THRESHOLD)
                {
                    l.setCustomShader(shader);
                }
                else
                {
                    l.unsetCustomShader();
                }
            }

            var ptm = GetComponent<OctopclPointCloud>();
            if (ptm != null)
            {
                // The custom colormap passes the user colour stops instead of a predefined lookup
                // table.
                if (_colormap == COLORMAP.CUSTOM)
                {
                    ptm.GetDistanceColors(_min_distance, _max_distance, _limited_colormap, _nbColorPositions, _colorPosition);
                }
                else
                {
                    ptm.GetDistanceColors(_min_distance, _max_distance, _limited_colormap, _colormap);
                }
            }

            var otm = GetComponent<OctopclTree>();
            if (otm != null)
            {
                if (_colormap == COLORMAP.CUSTOM)
                {
                    otm.GetDistanceColors(_min_distance, _max_distance, _limited_colormap, _nbColorPositions, _colorPosition);
                }
                else
                {
                    otm.GetDistanceColors(_min_distance, _max_distance, _limited_colormap, _colormap);
                }
            }

            var otmS = GetComponent<OctopclTreeServer>();
            if (otmS != null && otmS.Initialize())
            {
                // The server always receives the custom stops, whatever colormap is selected.
                otmS.setCustomColorMap(_nbColorPositions, _colorPosition);
                otmS.LoadFile();
            }
        }

        /// <summary>
        /// Updates the current rendering to use ambient.
        /// </summary>
        public void ShowAmbientColors()
        {
            unshowNormals();

            // Ambient colours are only requested from the octree; a plain point cloud component is
            // not updated here.
            var otm = GetComponent<OctopclTree>();
            if (otm != null)
            {
                otm.GetColors(Field.Ambient);
            }

            var otmS = GetComponent<OctopclTreeServer>();
            if (otmS != null && otmS.Initialize())
            {
                otmS.LoadFile();
            }
        }

        /// <summary>
        /// Updates the current rendering to use intensity.
        /// </summary>
        public void ShowScalarColors()
        {
            unshowNormals();

            var ptm = GetComponent<OctopclPointCloud>();
            if (ptm != null)
            {
                ptm.GetScalarColors(_min_scalar, _max_scalar);
            }

            var otm = GetComponent<OctopclTree>();
            if (otm != null)
            {
                otm.GetScalarColors(_min_scalar, _max_scalar);
            }

            var otmS = GetComponent<OctopclTreeServer>();
            if (otmS != null && otmS.Initialize())
            {
                otmS.LoadFile();
            }
        }

        private void unshowNormals()
        {
            GetComponent<OctopclAbstractAppearance>().UpdateMaterial();
            GetComponent<OctopclAbstractAppearance>().material.DisableKeyword("OCTOPCL_NORMAL");
        }

        /// <summary>
        /// Back to the initial state: scalar available, normal, distance and ambient not, colour
        /// displayed.
        /// </summary>
        private void resetFields()
        {
            unshowNormals();
            SetFieldAvailable(Field.Scalar, true);
            SetFieldAvailable(Field.Normal, false);
            SetFieldAvailable(Field.Distance, false);
            SetFieldAvailable(Field.Ambient, false);

            _field = Field.Color;
        }
        
        private void Awake()
        {
            // Serialized flag, so defaults are written only on the very first Awake and
            // user-edited stops survive reloads.
            if(_firstTimeInit)
            {
                //put default values for custom color mapping (only if there's nothing created already !)
                _nbColorPositions = 2;
                _colorPosition = new ColorPos[2];
                _colorPosition[0] = new ColorPos();
                _colorPosition[0].position = 0.0f;
                _colorPosition[0].color = new Color(0, 0, 0);
                _colorPosition[1] = new ColorPos();
                _colorPosition[1].position = 1.0f;
                _colorPosition[1].color = new Color(1, 1, 1);

                _firstTimeInit = false;
            }
        }
    }
}
