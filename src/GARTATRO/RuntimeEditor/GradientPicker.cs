/*
 * Edits a Unity Gradient in a dialog: each colour key, and each alpha key when alpha is editable,
 * gets a cloned slider whose value is the key's time. Slider moves, the colour editor and the
 * typed time and alpha fields all write into parallel lists of sliders and keys, indexed by the
 * selected key of each row, then push those lists into a working gradient and redraw a preview
 * texture. The m_interact flag is lowered around code-driven changes so the guarded handlers skip
 * them. Accepting or rejecting reports the working gradient; closing restores the original.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    public class GradientPicker : DialogContent
    {
        /// <summary>
        /// Raised when a colour key is selected; KeyColorKeyUnSelected below fires when an alpha
        /// key is selected instead.
        /// </summary>
        public event Action KeyColorKeySelected;
        public event Action KeyColorKeyUnSelected;
        /// <summary>
        /// Fires after every preview redraw with the new texture and the working gradient;
        /// GradientChanged fires only on accept or reject, GradientCanceled on close.
        /// </summary>
        public event Action<Texture2D, Gradient> CurrentGradientChanged;
        public event Action<Texture2D, Gradient> GradientChanged;
        public event Action<Texture2D> GradientCanceled;

        /// <summary>
        /// Frame tints for the highlighted key marker and for all the others.
        /// </summary>
        [SerializeField]
        private Color m_selectedKeyColor = default, m_unselectedKeyColor = default;
        [SerializeField]
        private ColorEditor m_colorEditor = default;
        /// <summary>
        /// Copy of the gradient passed to Init; Cancel restores the working gradient from it. The
        /// public setter replaces it, but Init overwrites it again.
        /// </summary>
        private Gradient m_originalGradient;
        public Gradient OriginalGradient {
            get => m_originalGradient; set => m_originalGradient = value;
        }
        public ColorEditor ColorEditor => m_colorEditor;
        /// <summary>
        /// Working gradient, rebuilt from m_colorKeys and m_alphaKeys after each edit.
        /// </summary>
        private Gradient m_modifiedGradient = default;

        /// <summary>
        /// Templates cloned once per alpha key and per colour key; the add-alpha control is shown
        /// only when alpha is editable.
        /// </summary>
        [SerializeField]
        private GameObject m_alphaKey = default, m_colorKey = default, m_addAlphaKey = default;
        /// <summary>
        /// While false, SetAlpha(float) and the slider time handlers return without doing anything.
        /// </summary>
        private bool m_interact;
        /// <summary>
        /// Text fields for the selected key's time as 0–100 and its alpha as 0–255.
        /// </summary>
        [SerializeField]
        private TMP_InputField m_positionComponent = default, m_alphaValue = default;
        [SerializeField]
        private GameObject m_colorComponent = default, m_alphaComponent = default;
        /// <summary>
        /// Alpha slider for the selected alpha key, read and written here on a 0 to 1 scale.
        /// </summary>
        [SerializeField]
        private Slider m_slider = default;
        [SerializeField]
        private RawImage m_texture = default;

        [SerializeField]
        private Button m_apply = default, m_cancel = default;

        #region Color variables

        /// <summary>
        /// Slider for each colour key; index i here matches index i in m_colorKeys, and every add
        /// or remove touches both lists.
        /// </summary>
        private List<Slider> m_colorKeyObjects = default;
        private List<GradientColorKey> m_colorKeys = default;
        /// <summary>
        /// Index, into both colour lists, of the highlighted colour key.
        /// </summary>
        private int m_selectedColorKey = default;

        #endregion

        #region Alpha Variables

        /// <summary>
        /// Alpha counterparts of the colour lists, kept parallel the same way. When alpha isn't
        /// editable, m_alphaKeys still holds the original keys but has no sliders.
        /// </summary>
        private List<Slider> m_alphaKeyObjects = default;
        private List<GradientAlphaKey> m_alphaKeys = default;
        private int m_selectedAlphaKey = default;

        #endregion

        protected override void InitDialog()
        {
            // The dialog's own OK and Cancel buttons are hidden; accept and close are handled
            // through the handlers below.
            m_parent.IsOkVisible = false;
            m_parent.IsCancelVisible = false;
            // On accept the working gradient is reported; on close it is rolled back through
            // Cancel.
            this.Accepted += delegate (DialogContent _) { this.OnGradientChanged((Texture2D)m_texture.texture, m_modifiedGradient); };
            this.Closed += delegate (DialogContent _) { this.Cancel(); };
        }

        /// <summary>
        /// Rejecting also reports the working gradient, not the original, before the base rejection
        /// runs.
        /// </summary>
        protected override void OnRejected()
        {
            this.OnGradientChanged((Texture2D)m_texture.texture, m_modifiedGradient);
            base.OnRejected();
        }

        /// <summary>
        /// Drops button listeners when the buttons are assigned, and closes the colour editor along
        /// with the picker.
        /// </summary>
        private void OnDestroy()
        {
            if (m_apply != null)
            {
                m_apply.onClick.RemoveAllListeners();
            }
            if (m_cancel != null)
            {
                m_cancel.onClick.RemoveAllListeners();
            }
            m_colorEditor.Close();
        }

        /// <summary>
        /// Call before editing: it resets the key lists and builds sliders from p_original, with
        /// p_isAlpha deciding whether alpha keys get sliders. m_interact stays false until the
        /// first preview is drawn.
        /// </summary>
        public void Init(Gradient p_original, bool p_isAlpha)
        {
            m_interact = false;

            // Colors
            m_colorKeyObjects = new List<Slider>();
            m_colorKeys = new List<GradientColorKey>();

            // Alpha
            m_alphaKeyObjects = new List<Slider>();
            m_alphaKeys = new List<GradientAlphaKey>();

            // Two separate copies of the keys, so edits to the working gradient leave both
            // p_original and the restore point untouched.
            m_originalGradient = new Gradient();
            m_originalGradient.SetKeys(p_original.colorKeys, p_original.alphaKeys);

            m_modifiedGradient = new Gradient();
            m_modifiedGradient.SetKeys(p_original.colorKeys, p_original.alphaKeys);

            // Colour editor changes are applied to whichever colour key is selected.
            m_colorEditor.ColorChanged += OnUpdateColor;
            m_addAlphaKey.SetActive(p_isAlpha);

            // The original alpha keys are kept; they get sliders first, so a colour key ends up
            // selected, and only when alpha is edited.
            foreach (GradientAlphaKey k in m_originalGradient.alphaKeys)
            {
                if (p_isAlpha)
                    CreateAlphaKey(k);
                else
                    m_alphaKeys.Add(k);
            }
            foreach (GradientColorKey k in m_originalGradient.colorKeys)
            {
                CreateColorKey(k);
            }
            CalculateTexture();
            m_interact = true;
        }


        /// <summary>
        /// Removes the selected colour key, subject to the two-key minimum in DeleteSelectColorKey.
        /// </summary>
        private void OnColorCanceled()
        {
            DeleteSelectColorKey();
        }

        /// <summary>
        /// Adds a slider and key for p_k and selects it. Unity gradients hold at most eight colour
        /// keys, so a ninth request is silently ignored.
        /// </summary>
        private void CreateColorKey(GradientColorKey p_k)
        {
            if (m_colorKeys.Count < 8)
            {
                Slider l_slider = Instantiate(m_colorKey, transform).GetComponent<Slider>();
                l_slider.name = "ColorKey";
                l_slider.gameObject.SetActive(true);
                l_slider.value = p_k.time;
                // The image three children down is the key's colour swatch; ChangeSelectedColorKey
                // tints the image two levels down as the selection frame.
                l_slider.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().color = p_k.color;

                m_colorKeyObjects.Add(l_slider);
                m_colorKeys.Add(p_k);
                // The listener captures the slider, not an index, because indices shift when keys
                // are deleted; SetTimeColorKey looks the index up on each call.
                l_slider.onValueChanged.AddListener((float p_value) => { SetTimeColorKey(p_value, l_slider); });
                ChangeSelectedColorKey(m_colorKeys.Count - 1);
            }
        }

        /// <summary>
        /// Only a left click adds a key. The new key takes the colour the gradient already has at
        /// p_time, so the preview's look doesn't change.
        /// </summary>
        public void CreateNewColorKey(float p_time)
        {
            if (Input.GetMouseButtonDown(0))
            {
                m_interact = false;
                CreateColorKey(new GradientColorKey(m_modifiedGradient.Evaluate(p_time), p_time));
                m_interact = true;
            }
        }

        /// <summary>
        /// Alpha version of CreateColorKey with the same eight-key limit; the swatch shows the
        /// alpha as a grey level, so alpha 0.25 gives a dark grey.
        /// </summary>
        private void CreateAlphaKey(GradientAlphaKey p_k)
        {
            if (m_alphaKeys.Count < 8)
            {
                Slider l_slider = Instantiate(m_alphaKey, transform).GetComponent<Slider>();
                l_slider.name = "AlphaKey";
                l_slider.gameObject.SetActive(true);
                l_slider.value = p_k.time;
                l_slider.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().color = new Color(p_k.alpha, p_k.alpha, p_k.alpha, 1);

                m_alphaKeyObjects.Add(l_slider);
                m_alphaKeys.Add(p_k);
                l_slider.onValueChanged.AddListener((float p_value) => { SetTimeAlphaKey(p_value, l_slider); });
                ChangeSelectedAlphaKey(m_alphaKeys.Count - 1);
            }
        }

        public void CreateNewAlphaKey(float p_time)
        {
            if (Input.GetMouseButtonDown(0))
            {
                m_interact = false;
                // Uses only the alpha channel of the sampled colour.
                CreateAlphaKey(new GradientAlphaKey(m_modifiedGradient.Evaluate(p_time).a, p_time));
                m_interact = true;
            }
        }

        /// <summary>
        /// Each call builds a new texture, shows it in the preview and raises
        /// CurrentGradientChanged.
        /// </summary>
        private void CalculateTexture()
        {
            Texture2D l_texture = CalculateTexture(m_modifiedGradient);
            m_texture.texture = l_texture;
            this.OnCurrentGradientChanged(l_texture, m_modifiedGradient);
        }

        /// <summary>
        /// Samples p_gradient at 325 evenly spaced times into a 325×1 texture. Time is i/325, so i
        /// = 0 gives 0, i = 162 gives about 0.498 and the last pixel, i = 324, about 0.997; time
        /// 1.0 itself is never sampled.
        /// </summary>
        public static Texture2D CalculateTexture(Gradient p_gradient)
        {
            Color[] l_cols = new Color[325];

            for (int i = 0; i < l_cols.Length; i++)
            {
                l_cols[i] = p_gradient.Evaluate((float)i / (float)l_cols.Length);
            }

            // Clamp stops the two ends blending into each other when the strip is stretched, and
            // Bilinear smooths between samples.
            Texture2D l_output = new Texture2D(l_cols.Length, 1) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            l_output.SetPixels(l_cols);
            l_output.Apply();

            return l_output;
        }

        /// <summary>
        /// Sets the selected alpha key's value while keeping its time, then refreshes the gradient,
        /// the 0–255 field and the marker swatch. Example: 0.5 gives 127.5, which RoundToInt shows
        /// as 128.
        /// </summary>
        public void SetAlpha(float p_value)
        {
            if (m_interact)
            {
                m_alphaKeys[m_selectedAlphaKey] = new GradientAlphaKey(p_value, m_alphaKeys[m_selectedAlphaKey].time);
                m_modifiedGradient.SetKeys(m_colorKeys.ToArray(), m_alphaKeys.ToArray());
                CalculateTexture();
                m_alphaValue.text = Mathf.RoundToInt(p_value * 255).ToString();
                m_alphaKeyObjects[m_selectedAlphaKey].transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().color = new Color(p_value, p_value, p_value, 1);
            }
        }

        /// <summary>
        /// Typed alpha: "300" clamps to 255 and becomes 1.0, and "-5" becomes 0; text that isn't an
        /// integer makes int.Parse throw. The key itself changes only if the slider's value change
        /// reaches SetAlpha(float).
        /// </summary>
        public void SetAlpha(string p_value)
        {
            m_slider.value = Mathf.Clamp(int.Parse(p_value), 0, 255) / 255f;
            CalculateTexture();
        }

        /// <summary>
        /// Moves the highlight to colour key p_value. The old index is checked against the count
        /// because after a deletion it may point past the end. The selected alpha marker is also
        /// un-highlighted, so only one key across both rows looks selected. Select() gives the
        /// slider UI focus.
        /// </summary>
        private void ChangeSelectedColorKey(int p_value)
        {
            if (m_colorKeyObjects.Count > m_selectedColorKey)
            {
                m_colorKeyObjects[m_selectedColorKey].transform.GetChild(0).GetChild(0).GetComponent<Image>().color = m_unselectedKeyColor;
            }
            if (m_alphaKeyObjects.Count > 0)
            {
                m_alphaKeyObjects[m_selectedAlphaKey].transform.GetChild(0).GetChild(0).GetComponent<Image>().color = m_unselectedKeyColor;
            }

            m_colorKeyObjects[p_value].transform.GetChild(0).GetChild(0).GetComponent<Image>().color = m_selectedKeyColor;

            m_selectedColorKey = p_value;
            m_colorKeyObjects[p_value].Select();
        }

        /// <summary>
        /// Mirror of ChangeSelectedColorKey for the alpha row.
        /// </summary>
        private void ChangeSelectedAlphaKey(int p_value)
        {
            if (m_alphaKeyObjects.Count > m_selectedAlphaKey)
            {
                m_alphaKeyObjects[m_selectedAlphaKey].transform.GetChild(0).GetChild(0).GetComponent<Image>().color = m_unselectedKeyColor;
            }
            if (m_colorKeyObjects.Count > 0)
            {
                m_colorKeyObjects[m_selectedColorKey].transform.GetChild(0).GetChild(0).GetComponent<Image>().color = m_unselectedKeyColor;
            }

            m_alphaKeyObjects[p_value].transform.GetChild(0).GetChild(0).GetComponent<Image>().color = m_selectedKeyColor;

            m_selectedAlphaKey = p_value;
            m_alphaKeyObjects[p_value].Select();
        }

        /// <summary>
        /// Right-click deletes p_s, keeping at least two keys. A removal at or before the selection
        /// shifts it down one: with four keys and key 2 selected, deleting key 1 reselects index 1,
        /// which is the same key; deleting key 2 selects key 1; deleting key 3 leaves the selection
        /// alone. p_s must be one of the colour key sliders.
        /// </summary>
        public void CheckDeleteColorKey(Slider p_s)
        {
            if (Input.GetMouseButtonDown(1))
            {
                if (m_colorKeys.Count > 2)
                {
                    int l_index = m_colorKeyObjects.IndexOf(p_s);

                    Destroy(m_colorKeyObjects[l_index].gameObject);
                    m_colorKeyObjects.RemoveAt(l_index);
                    m_colorKeys.RemoveAt(l_index);

                    if (l_index <= m_selectedColorKey)
                    {
                        ChangeSelectedColorKey(Mathf.Max(0, m_selectedColorKey - 1));
                    }
                    m_modifiedGradient.SetKeys(m_colorKeys.ToArray(), m_alphaKeys.ToArray());
                    CalculateTexture();
                }
            }

        }

        /// <summary>
        /// Deletes the selected colour key and selects the one before it, or index 0, keeping the
        /// two-key minimum.
        /// </summary>
        private void DeleteSelectColorKey()
        {
            if (m_colorKeys.Count > 2)
            {
                Destroy(m_colorKeyObjects[m_selectedColorKey].gameObject);
                m_colorKeyObjects.RemoveAt(m_selectedColorKey);
                m_colorKeys.RemoveAt(m_selectedColorKey);

                ChangeSelectedColorKey(Mathf.Max(0, m_selectedColorKey - 1));
                m_modifiedGradient.SetKeys(m_colorKeys.ToArray(), m_alphaKeys.ToArray());
                CalculateTexture();
            }
        }

        /// <summary>
        /// Alpha version of CheckDeleteColorKey, with the same two-key minimum and selection shift.
        /// </summary>
        public void CheckDeleteAlphaKey(Slider p_slider)
        {
            if (Input.GetMouseButtonDown(1))
            {
                if (m_alphaKeys.Count > 2)
                {
                    int l_index = m_alphaKeyObjects.IndexOf(p_slider);
                    Destroy(m_alphaKeyObjects[l_index].gameObject);
                    m_alphaKeyObjects.RemoveAt(l_index);
                    m_alphaKeys.RemoveAt(l_index);

                    if (l_index <= m_selectedAlphaKey)
                    {
                        ChangeSelectedAlphaKey(Mathf.Max(0, m_selectedAlphaKey - 1));
                    }
                    m_modifiedGradient.SetKeys(m_colorKeys.ToArray(), m_alphaKeys.ToArray());

                    CalculateTexture();
                }
            }

        }

        /// <summary>
        /// Brings the clicked key in front of its siblings, highlights it and switches the panel to
        /// colour editing. A time of 0.25 shows as 25. The colour is pushed without notification so
        /// OnUpdateColor doesn't write it straight back.
        /// </summary>
        public void SelectColorKey(Slider l_slider)
        {
            l_slider.transform.SetAsLastSibling();
            ChangeSelectedColorKey(m_colorKeyObjects.IndexOf(l_slider));
            m_alphaComponent.SetActive(false);
            m_colorComponent.SetActive(true);
            m_positionComponent.text = Mathf.RoundToInt(m_colorKeys[m_selectedColorKey].time * 100).ToString();
            m_colorEditor.SetColorWithoutNotify(m_colorKeys[m_selectedColorKey].color);
            this.OnKeyColorKeySelected();
        }

        /// <summary>
        /// Alpha counterpart: shows the alpha panel and fills the slider (0–1) and the 0–255 field,
        /// so alpha 1 shows 255, then raises KeyColorKeyUnSelected.
        /// </summary>
        public void SelectAlphaKey(Slider p_slider)
        {
            p_slider.transform.SetAsLastSibling();
            ChangeSelectedAlphaKey(m_alphaKeyObjects.IndexOf(p_slider));
            m_colorComponent.SetActive(false);
            m_alphaComponent.SetActive(true);
            m_positionComponent.text = Mathf.RoundToInt(m_alphaKeys[m_selectedAlphaKey].time * 100).ToString();
            m_slider.value = m_alphaKeys[m_selectedAlphaKey].alpha;
            m_alphaValue.text = Mathf.RoundToInt(m_alphaKeys[m_selectedAlphaKey].alpha * 255).ToString();
            this.OnKeyColorKeyUnSelected();
        }

        /// <summary>
        /// Slider callback for an alpha key's time; skipped while m_interact is false. The index is
        /// found from the slider because deletions renumber keys.
        /// </summary>
        private void SetTimeAlphaKey(float p_time, Slider p_slider)
        {
            if (m_interact)
            {
                int l_index = m_alphaKeyObjects.IndexOf(p_slider);
                m_alphaKeys[l_index] = new GradientAlphaKey(m_alphaKeys[l_index].alpha, p_time);
                m_modifiedGradient.SetKeys(m_colorKeys.ToArray(), m_alphaKeys.ToArray());
                CalculateTexture();
                m_positionComponent.text = Mathf.RoundToInt(p_time * 100).ToString();
            }
        }

        /// <summary>
        /// Colour version of SetTimeAlphaKey; it also shows the new time as 0–100 in the position
        /// field.
        /// </summary>
        private void SetTimeColorKey(float p_time, Slider p_slider)
        {
            if (m_interact)
            {
                int l_index = m_colorKeyObjects.IndexOf(p_slider);
                m_colorKeys[l_index] = new GradientColorKey(m_colorKeys[l_index].color, p_time);
                m_modifiedGradient.SetKeys(m_colorKeys.ToArray(), m_alphaKeys.ToArray());
                CalculateTexture();
                m_positionComponent.text = Mathf.RoundToInt(p_time * 100).ToString();
            }
        }

        /// <summary>
        /// Applies a typed time to the selected key of whichever panel is visible: "37" gives 0.37,
        /// and "150" clamps to 1.0. m_interact is lowered so setting the slider's value doesn't
        /// also run SetTime*Key; the key is written here directly.
        /// </summary>
        public void SetTime(string p_time)
        {
            float l_time = Mathf.Clamp(int.Parse(p_time), 0, 100) * 0.01f;
            m_interact = false;
            if (m_colorComponent.activeSelf)
            {
                m_colorKeyObjects[m_selectedColorKey].value = l_time;
                m_colorKeys[m_selectedColorKey] = new GradientColorKey(m_colorKeys[m_selectedColorKey].color, l_time);
            }
            else
            {
                m_alphaKeyObjects[m_selectedAlphaKey].value = l_time;
                m_alphaKeys[m_selectedAlphaKey] = new GradientAlphaKey(m_alphaKeys[m_selectedAlphaKey].alpha, l_time);
            }
            m_modifiedGradient.SetKeys(m_colorKeys.ToArray(), m_alphaKeys.ToArray());
            CalculateTexture();
            m_interact = true;
        }

        private void OnUpdateColor(Color p_color)
        {
            UpdateGradient(m_selectedColorKey, p_color);
        }

        /// <summary>
        /// Replaces the colour of key p_index while keeping its time, then updates its swatch and
        /// the preview.
        /// </summary>
        private void UpdateGradient(int p_index, Color p_c)
        {
            m_interact = false;
            m_colorKeys[p_index] = new GradientColorKey(p_c, m_colorKeys[p_index].time);
            m_colorKeyObjects[p_index].transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().color = p_c;
            m_modifiedGradient.SetKeys(m_colorKeys.ToArray(), m_alphaKeys.ToArray());
            CalculateTexture();
            m_interact = true;
        }

        /// <summary>
        /// Runs when the dialog closes. The working gradient field is pointed at the original
        /// object, so afterwards both fields refer to the same Gradient. The redrawn texture is
        /// then reported through GradientCanceled, and the key lists are left as they were.
        /// </summary>
        private void Cancel()
        {
            m_modifiedGradient = m_originalGradient;
            this.CalculateTexture();
            this.OnGradientCanceled((Texture2D)m_texture.texture);
        }

        /// <summary>
        /// These protected virtual raisers let subclasses hook into or replace each event.
        /// </summary>
        protected virtual void OnKeyColorKeySelected()
        {
            this.KeyColorKeySelected?.Invoke();
        }

        protected virtual void OnKeyColorKeyUnSelected()
        {
            this.KeyColorKeyUnSelected?.Invoke();
        }

        protected virtual void OnCurrentGradientChanged(Texture2D p_texture, Gradient p_gradient)
        {
            this.CurrentGradientChanged?.Invoke(p_texture, p_gradient);
        }

        protected virtual void OnGradientChanged(Texture2D p_texture, Gradient p_gradient)
        {
            this.GradientChanged?.Invoke(p_texture, p_gradient);
        }

        protected virtual void OnGradientCanceled(Texture2D p_texture)
        {
            this.GradientCanceled?.Invoke(p_texture);
        }
    }
}
