/*
 * Keeps a TextMesh label turned toward a target, falling back to the main camera when none is set.
 * It hides the label's renderers beyond a culling distance and scales the label so its world size
 * follows a distance curve. Update turns the label, measures the distance and applies culling.
 * OnWillRenderObject then sizes the label from the distance that the last Update stored. Awake
 * must run first, because it collects the child renderers and builds the size curve.
 */
using UnityEngine;

namespace Interact
{
    public class LabelBillboard : MonoBehaviour
    {
        [SerializeField] protected TextMesh m_labelField;
        [SerializeField] protected Transform m_targetToLookAt;
        [SerializeField] protected float m_cullingDistance;
        /// <summary>
        /// Hysteresis band: once hidden, the label reappears only this far inside the culling
        /// distance, so it does not flicker at the boundary.
        /// </summary>
        [SerializeField] protected float m_cullingEpsilon = .5F;
        protected Renderer[] m_renderers;
        protected bool m_isCulled;
        protected float m_distance;
        protected AnimationCurve m_sizeLaw;
        /// <summary>
        /// Amount Highlight adds to or subtracts from the fontStyle value; calls with true and
        /// false must be paired to restore the original style.
        /// </summary>
        protected int m_deltaFontSize = 5;

        public virtual string Text
        {
            get => m_labelField.text;
            set
            {
                // Null or empty text is ignored, so the label keeps its previous text.
                if (!string.IsNullOrEmpty(value))
                {
                    m_labelField.text = value;
                }
            }
        }

        protected virtual void Awake()
        {
            m_distance = 0F;
            m_renderers = GetComponentsInChildren<Renderer>();
            DefineSizeLaw();
        }

        protected virtual void Update()
        {
            // Retries the main camera every frame until a target exists; SetTarget can replace it
            // with another transform.
            if (m_targetToLookAt == null && Camera.main != null)
            {
                m_targetToLookAt = Camera.main.transform;
            }

            LookAtTarget();

            if (m_targetToLookAt != null)
            {
                m_distance = Vector3.Distance(transform.position, m_targetToLookAt.position);
            }
            else
            {
                m_distance = 0F;
            }

            ApplyCulling(m_distance);
        }

        protected virtual void OnWillRenderObject()
        {
            ApplySize(m_distance);
        }

        public virtual void Highlight(bool p_value)
        {
            if (p_value)
            {
                m_labelField.fontStyle = m_labelField.fontStyle + m_deltaFontSize;
            }
            else
            {
                m_labelField.fontStyle = m_labelField.fontStyle - m_deltaFontSize;
            }
        }

        public virtual void SetTarget(Transform p_target)
        {
            if (p_target != null)
            {
                m_targetToLookAt = p_target;
            }
        }

        protected virtual void LookAtTarget()
        {
            if (m_targetToLookAt != null)
            {
                this.transform.LookAt(m_targetToLookAt);
                // LookAt aims the local forward axis at the target; the half turn about Y then
                // points it away, so the target sees the label's front.
                this.transform.Rotate(0, 180F, 0);
            }
        }

        protected virtual void ApplyCulling(float p_distance)
        {
            // Example: with a culling distance of 10 and an epsilon of 0.5, the label hides at 10
            // or more and shows again only at 9.5 or less. Renderers are set to the old culled
            // flag, which is false when hiding and true when showing, and only then is the flag
            // flipped.
            if ((!m_isCulled && p_distance >= m_cullingDistance) || (m_isCulled && p_distance <= (m_cullingDistance - m_cullingEpsilon)))
            {
                for (int i = 0; i < m_renderers.Length; i++)
                {
                    m_renderers[i].enabled = m_isCulled;
                }

                m_isCulled = !m_isCulled;
            }
        }

        protected virtual void ApplySize(float p_distance)
        {
            // The curve value is the wanted world size. Local scale is reset to one so that
            // lossyScale reflects only the parents; dividing by it then cancels them. Example: a
            // parent scale of 2 and a size of 1 give a local scale of 0.5.
            float tmpSize = m_sizeLaw.Evaluate(p_distance);

            this.transform.localScale = Vector3.one;

            this.transform.localScale = new Vector3(tmpSize / this.transform.lossyScale.x,
                                                    tmpSize / this.transform.lossyScale.y,
                                                    tmpSize / this.transform.lossyScale.z);
        }

        protected virtual void DefineSizeLaw()
        {
            // Size stays at 1 from distance 0 to 3, then rises to 3.5 at distance 20. The shared
            // tangent 2.5/17 equals (3.5 - 1) / (20 - 3), the slope of that straight segment.
            m_sizeLaw = new AnimationCurve();

            Keyframe key1 = new Keyframe(0F, 1F);
            key1.weightedMode = WeightedMode.Both;
            key1.outTangent = 0F;
            m_sizeLaw.AddKey(key1);

            Keyframe key2 = new Keyframe(3F, 1F);
            key2.weightedMode = WeightedMode.Both;
            key2.inTangent = 0F;
            key2.outTangent = (2.5F / 17F);
            m_sizeLaw.AddKey(key2);

            Keyframe key3 = new Keyframe(20F, 3.5F);
            key3.weightedMode = WeightedMode.Both;
            key3.inTangent = (2.5F / 17F);
            m_sizeLaw.AddKey(key3);
        }
    }
}
