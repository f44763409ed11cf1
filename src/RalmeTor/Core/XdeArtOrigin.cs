/*
 * Switches a tracking origin between Z-up and Y-up frames. Only the YUp setter writes rotations:
 * it turns this transform -90° about X and gives the optional marker target the opposite +90°
 * turn.
 */
using UnityEngine;
using RalmeTor.Core.Utils;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/ART/Xde ART Origin")]
    public class XdeArtOrigin : MonoBehaviour
    {
        [HideInInspector, SerializeField]
        bool _yup;
        
        public Transform markerTarget;
        public bool YUp
        {
            get
            {
                return _yup;
            }
            set
            {
                if (value)
                {
                    transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));

                    if (markerTarget != null)
                    {
                        markerTarget.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
                    }
                }
                else
                {
                    transform.localRotation = Quaternion.identity;

                    if (markerTarget != null)
                    {
                        markerTarget.localRotation = Quaternion.identity;
                    }
                }

                // The value is stored only after the rotations are written, in a serialized field,
                // so the choice persists; the getter returns this field and never checks the
                // actual rotations.
                _yup = value;
            }
        }
    }
}
