/*
 * Highlights the parts still to be placed in a placing step by putting outline components on them
 * and removing them once the part is placed or its step is cleared. XdeAsbOutline decides which
 * parts get outlines and delegates the drawing to an IOutlineRenderer, which is a
 * QuickOutlineRenderer unless one is injected before Start. The renderer keeps the current color
 * and thickness, applies them to new outlines and pushes changes to the outlines it created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Assembly
{
    internal class QuickOutlineRenderer : IOutlineRenderer
    {
        private Color lineColor = Color.white;
        private float lineThickness = 2.5f;

        /// <summary>
        /// Holds only the outlines this renderer created; Enable, the setters and RemoveAllOutlines
        /// reach no others.
        /// </summary>
        private List<QuickOutline.Outline> outlines = new List<QuickOutline.Outline>();

        public void SetLineColor(Color color)
        {
            lineColor = color;
            foreach (var outline in outlines)
            {
                outline.OutlineColor = lineColor;
            }
        }

        public void SetLineThickness(float thickness)
        {
            lineThickness = thickness;
            foreach (var outline in outlines)
            {
                outline.OutlineWidth = lineThickness;
            }
        }

        public void Enable(bool enabled)
        {
            foreach (var outline in outlines)
            {
                outline.enabled = enabled;
            }
        }

        /// <summary>
        /// Outlines the object and, recursively, its child parts. Returns true only if a new
        /// outline component was created somewhere in that tree. An outline already present is
        /// restyled but not added to the list.
        /// </summary>
        public bool AddOutline(GameObject go)
        {
            if (go == null)
            {
                return false;
            }

            bool outlineChanged = false;

            QuickOutline.Outline outline = go.GetComponent<QuickOutline.Outline>();
            if (outline == null)
            {
                outline = go.AddComponent<QuickOutline.Outline>();
                outline.OutlineMode = QuickOutline.Outline.Mode.OutlineVisible;
                outline.OutlineColor = lineColor;
                outline.OutlineWidth = lineThickness;

                outlines.Add(outline);

                outlineChanged = true;
            }
            else
            {
                outline.OutlineColor = lineColor;
                outline.OutlineWidth = lineThickness;
            }

            XdeAsbPart part = go.GetComponent<XdeAsbPart>();
            if (part != null)
            {
                foreach (XdeAsbPart child in part.childrenParts)
                {
                    if (AddOutline(child.gameObject))
                    {
                        outlineChanged = true;
                    }
                }
            }

            return outlineChanged;
        }

        /// <summary>
        /// Destroys outline components on the object, its active descendants and its child parts,
        /// recursively. Returns true if any was destroyed, whether or not this renderer created it.
        /// </summary>
        public bool RemoveOutline(GameObject go)
        {
            if (go == null)
            {
                return false;
            }

            bool outlineChanged = false;

            QuickOutline.Outline[] outlinesToRemove = go.GetComponentsInChildren<QuickOutline.Outline>();
            foreach (QuickOutline.Outline outline in outlinesToRemove)
            {
                outlines.Remove(outline);
                Object.Destroy(outline);

                outlineChanged = true;
            }

            XdeAsbPart part = go.GetComponent<XdeAsbPart>();
            if (part != null)
            {
                foreach (XdeAsbPart child in part.childrenParts)
                {
                    if (RemoveOutline(child.gameObject))
                    {
                        outlineChanged = true;
                    }
                }
            }

            return outlineChanged;
        }

        /// <summary>
        /// Destroys only tracked outlines, then empties the list so later calls do not touch
        /// destroyed components.
        /// </summary>
        public void RemoveAllOutlines()
        {
            foreach (var outline in outlines)
            {
                Object.Destroy(outline);
            }

            outlines.Clear();
        }
    }

    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Outline")]
    public class XdeAsbOutline : XdeAsbVisualGuide
    {
        #region Attributes & Parameters
        /// <summary>
        /// Color of the part outlines when highlighted
        /// </summary>
        [SerializeField] protected Color lineColor = defaultVisualGuideColor;

        /// <summary>
        /// How much the outline should be widened/extended by
        /// </summary>
        [SerializeField] protected float lineThickness = 2;

        /// <summary>
        /// Stays null until Start or the OutlineRenderer setter provides one, and every guide
        /// method returns early while it is null.
        /// </summary>
        protected IOutlineRenderer outlineRenderer;
        #endregion

        #region Accessors & Modificators
        public Color LineColor
        {
            get { return lineColor; }

            set
            {
                lineColor = value;
                if (outlineRenderer != null)
                {
                    outlineRenderer.SetLineColor(lineColor);
                }
            }
        }

        public float LineThickness
        {
            get { return lineThickness; }

            set
            {
                lineThickness = value;
                if (outlineRenderer != null)
                {
                    outlineRenderer.SetLineThickness(lineThickness);
                }
            }
        }

        public IOutlineRenderer OutlineRenderer
        {
            get
            {
                return outlineRenderer;
            }
            // Only the color is pushed to an injected renderer; thickness reaches it on the next
            // LineThickness assignment.
            set
            {
                outlineRenderer = value;
                if (outlineRenderer != null)
                {
                    outlineRenderer.SetLineColor(lineColor);
                }
            }
        }
        #endregion

        #region Unity Methods
        /// <summary>
        /// A renderer injected earlier is kept; otherwise the default one is created and OnValidate
        /// pushes both the color and the thickness to it.
        /// </summary>
        public void Start()
        {
            if (outlineRenderer == null)
            {
                outlineRenderer = new QuickOutlineRenderer();
                OnValidate();
            }
        }

        /// <summary>
        /// Only for steps of exactly type XdeAsbPlacing: each part is outlined while not placed and
        /// loses its outline once placed, and a step with no keypoints is left untouched.
        /// </summary>
        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            if (outlineRenderer == null)
            {
                return;
            }

            System.Type myType = step.GetType();
            if (myType == typeof(XdeAsbPlacing))
            {
                XdeAsbPlacing placing = step as XdeAsbPlacing;
                for (int i = 0; i < placing.Parts.Count; i++)
                {
                    if (placing.keypoints.Count != 0)
                    {
                        if (!placing.Parts[i].isPlaced)
                        {
                            outlineRenderer.AddOutline(placing.Parts[i].gameObject);
                        }
                        else
                        {
                            outlineRenderer.RemoveOutline(placing.Parts[i].gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes outlines from the step's non-null parts and their child parts, whether placed or
        /// not.
        /// </summary>
        public override void Clear(XdeAsbStep step)
        {
            if (outlineRenderer == null)
            {
                return;
            }

            System.Type myType = step.GetType();
            if (myType == typeof(XdeAsbPlacing))
            {
                XdeAsbPlacing placing = step as XdeAsbPlacing;
                for (int i = 0; i < placing.Parts.Count; i++)
                {
                    if(placing.Parts[i] != null)
                        outlineRenderer.RemoveOutline(placing.Parts[i].gameObject);
                }
            }
        }

        public override void Clear()
        {
            if (outlineRenderer == null)
            {
                return;
            }

            outlineRenderer.RemoveAllOutlines();
        }
        
        /// <summary>
        /// Reassigns both fields through the properties so any renderer present gets the inspector
        /// values; with no renderer yet it only stores them.
        /// </summary>
        void OnValidate()
        {
            LineColor = lineColor;
            LineThickness = lineThickness;
        }
        #endregion
    }
}
