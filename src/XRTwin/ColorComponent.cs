/*
 * Edits the material colours of the selected scene entities through a row of ColorEditor instances
 * built from a prefab. OnActivation collects each target's appearance behaviour and, for entities
 * that are not combined, its MeshRenderer, then builds or resizes the editors to the first
 * appearance's colour count, capped at m_colorsDefaultNumber until the toggle expands the list. A
 * picker change goes through SetColorsToMeshRenderers, which picks a transparent or standard
 * triplanar material by alpha, tints each renderer and stores the colour on every appearance that
 * has that slot. Colour pastes from the three managers reach the editors while the panel is
 * active, as OnActivation subscribes and OnDeactivation unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using Battlehub.RTCommon;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;

namespace XRTwin
{
    public class ColorComponent : InspectorEditor
    {
        /// <summary>
        /// Window name handed to CreateDialogWindow for the colour dialog.
        /// </summary>
        const string CMD = "selectcolor";

        [SerializeField] private XRApplication m_application;
        [SerializeField] private ColorEditor m_prefabColorEditor;
        [SerializeField] private Transform m_rootColorEditors;
        /// <summary>
        /// Number of colour slots shown before the toggle expands the list to every colour of the
        /// first appearance.
        /// </summary>
        [SerializeField] private int m_colorsDefaultNumber;
        
        /// <summary>
        /// Position i edits material slot i; the list only grows by appending in increasing slot
        /// order and shrinks from the end, which keeps that match.
        /// </summary>
        private List<ColorEditor> m_colorEditors;

        [SerializeField] private XRToggle m_toggleColors;
        [SerializeField] private GameObject m_ToggleSeeAll;
        [SerializeField] private GameObject m_ToggleHide;

        [SerializeField] private Button m_openContextMenu;

        private MainWindow m_editor;
        private List<MeshAppearanceBehaviour> m_appearances;
        /// <summary>
        /// Pairs each non-combined entity with its renderer so drawings can be told apart when
        /// materials are swapped.
        /// </summary>
        private List<(SceneEntity, MeshRenderer)> m_meshRenderers;

        [SerializeField] private ComponentBehaviour m_componentBehaviour;
        private bool m_isRestricted;
        private SceneEntity[] m_targets;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index)
        {
            m_targets = p_entities as SceneEntity[] ?? p_entities.ToArray();
            // With no targets, nothing is gathered or subscribed.
            if (m_targets.Length <= 0) return;
            
            m_editor = IOC.Resolve<MainWindow>();
            
            // These lists are created when null and cleared here, so each activation holds only
            // the new targets.
            m_appearances ??= new List<MeshAppearanceBehaviour>();
            m_meshRenderers ??= new List<(SceneEntity, MeshRenderer)>();
            m_appearances.Clear();
            m_meshRenderers.Clear();
            foreach (SceneEntity l_entity in p_entities)
            {
                if (l_entity.TryGetBehaviour(Feature.APPEARANCE, out MeshAppearanceBehaviour l_appearance))
                {
                    m_appearances.Add(l_appearance);
                }

                // Combined entities still contribute their appearance but get no renderer entry,
                // so a colour change updates their stored colour without tinting a renderer here.
                if (l_entity.IsCombined == false)
                {
                    m_meshRenderers.Add((l_entity, l_entity.ScenePart.GetComponent<MeshRenderer>()));
                }
            }
            
            // Colors
            if (m_appearances.Count != 0)
            {
                // The first activation builds the editors and adds the toggle listener once; later
                // activations reuse and resize the same list.
                if (m_colorEditors == null)
                {
                    m_colorEditors = new List<ColorEditor>();
                    // Editors are built from the first appearance's colour count, capped at
                    // m_colorsDefaultNumber. A slot edited beyond another selected model's
                    // materials leaves that model as it is.
                    for (int i = 0; i < m_appearances[0].Colors.Length && i < m_colorsDefaultNumber; i++)
                    {
                        InstantiateColorEditor(i);
                    }

                    m_toggleColors.onValueChanged.AddListener(OnToggleValueChange);
                    // With m_colorsDefaultNumber at 4, a first appearance with 3 or 4 colours
                    // hides the toggle, while 6 colours builds 4 editors and shows it.
                    if (m_appearances[0].Colors.Length <= m_colorsDefaultNumber)
                    {
                        m_toggleColors.gameObject.SetActive(false);
                    }
                }
                else
                {
                    m_application.ColorTheme.GetColor(Theme.DEFAULT);
                    m_toggleColors.gameObject.SetActive(m_appearances[0].Colors.Length > m_colorsDefaultNumber);
                    // An expanded list (more editors than the default) shows every colour,
                    // otherwise the count stays capped: with default 4, six editors and a new
                    // first appearance of 3 colours give 3, while four editors and 8 colours give
                    // 4.
                    int l_count = m_colorEditors.Count > m_colorsDefaultNumber ? m_appearances[0].Colors.Length : Mathf.Min(m_appearances[0].Colors.Length, m_colorsDefaultNumber);
                    // Removing from the end keeps the lower indices, and so their slot bindings,
                    // valid.
                    for (int i = m_colorEditors.Count - 1; i >= l_count; i--)
                    {
                        Destroy(m_colorEditors[i].gameObject);
                        m_colorEditors.RemoveAt(i);
                    }
                    // Surviving editors show the new selection's colours; editors created below
                    // get theirs in InstantiateColorEditor.
                    for (int i = 0; i < m_colorEditors.Count; i++)
                    {
                        m_colorEditors[i].SetColorWithoutNotify(m_appearances[0].Colors[i]);
                    }
                    for (int i = m_colorEditors.Count; i < l_count; i++)
                    {
                        InstantiateColorEditor(i);
                    }
                    // Re-enables editors that OnDeactivation left non-interactable.
                    foreach (ColorEditor l_colorEditor in m_colorEditors)
                    {
                        l_colorEditor.SetInteractable(true);
                    }
                }
            }

            new ComponentOption(m_application, Feature.APPEARANCE, m_openContextMenu);
            
            m_application.DataModel.Managers.Models.PastColors += SetColorsToColorEditors;
            m_application.DataModel.Managers.RigidBodies.PastColors += SetColorsToColorEditors;
            m_application.DataModel.Managers.Drawings.PastColors += SetColorsToColorEditors;

            m_componentBehaviour.SetMode();
        }

        /// <summary>
        /// Each editor's handlers capture p_index, so its changes and picker openings target that
        /// slot; the starting colour is read from the first appearance, so p_index must be below
        /// its colour count.
        /// </summary>
        private void InstantiateColorEditor(int p_index)
        {
            ColorEditor l_colorEditor = Instantiate(m_prefabColorEditor, m_rootColorEditors);

            l_colorEditor.ColorChanged += p_color => { OnColorPickerChanged(p_index, p_color); };
            l_colorEditor.ColorPickerOpened += () => { OnColorPickerOpened(p_index); };
            l_colorEditor.Dialog = CreateSelectColorDialog;

            l_colorEditor.SetColorWithoutNotify(m_appearances[0].Colors[p_index]);
            
            m_colorEditors.Add(l_colorEditor);
        }

        /// <summary>
        /// A pasted array longer than the editor list is cut off: 6 colours and 4 editors set slots
        /// 0 to 3.
        /// </summary>
        private void SetColorsToColorEditors(Color[] p_colors)
        {
            for (int i = 0; i < p_colors.Length; i++)
            {
                if (i >= m_colorEditors.Count)
                {
                    return;
                }
                m_colorEditors[i].SetColor(p_colors[i]);
            }
        }

        /// <summary>
        /// Renderers and appearances lacking the slot are skipped. A non-drawing renderer's slot
        /// gets the transparent triplanar material when alpha is below 255 and the standard one at
        /// 255, so alpha 128 picks transparent. The colour is then written through materials, which
        /// in Unity gives the renderer its own material instances, and stored as the initial colour
        /// of each appearance that has the slot.
        /// </summary>
        private void SetColorsToMeshRenderers(int p_indexMaterial, Color32 p_color)
        {
            foreach ((SceneEntity, MeshRenderer) l_meshRenderer in m_meshRenderers)
            {
                if (p_indexMaterial >= l_meshRenderer.Item2.sharedMaterials.Length) continue;
                if (l_meshRenderer.Item1 is DrawingEntity == false)
                {
                    // SetMaterial itself walks every non-drawing renderer, so this repeats the
                    // same swap once per such renderer in this loop.
                    SetMaterial(p_indexMaterial, p_color.a != 255? m_application.DataModel.Managers.Models.TransparentTriplanar : m_application.DataModel.Managers.Models.StandardTriplanar);
                }
    
                l_meshRenderer.Item2.materials[p_indexMaterial].color = p_color;
            }

            foreach (MeshAppearanceBehaviour l_appearance in m_appearances)
            {
                if (p_indexMaterial >= l_appearance.Colors.Length) continue;
                l_appearance.UpdateInitialColor(p_indexMaterial, p_color);
            }
        }


        /// <summary>
        /// Drawings and renderers without the slot are left alone.
        /// </summary>
        private void SetMaterial(int p_idMaterial, Material p_material)
        {
            foreach ((SceneEntity, MeshRenderer) l_meshRenderer in m_meshRenderers)
            {
                if (l_meshRenderer.Item1 is DrawingEntity) continue;
                // sharedMaterials returns a copy of the array, so the change only takes effect
                // once the array is assigned back below.
                Material[] l_materials = l_meshRenderer.Item2.sharedMaterials;
                if (p_idMaterial >= l_materials.Length) continue;
                l_materials[p_idMaterial] = p_material;
                l_meshRenderer.Item2.sharedMaterials = l_materials;
            }
        }

        private void OnColorPickerChanged(int p_index, Color32 p_color)
        {
            this.SetColorsToMeshRenderers(p_index, p_color);
        }

        /// <summary>
        /// Expanding swaps the see-all and hide buttons, adds editors for slots from
        /// m_colorsDefaultNumber up to the first appearance's colour count and reapplies the stored
        /// restriction to them; with default 4 and 6 colours it adds slots 4 and 5. Collapsing
        /// destroys the editors past the default.
        /// </summary>
        private void OnToggleValueChange(bool p_value)
        {
            m_ToggleSeeAll.SetActive(!p_value);
            m_ToggleHide.SetActive(p_value);
            if (p_value)
            {
                for (int i = m_colorsDefaultNumber; i < m_appearances[0].Colors.Length; i++)
                {
                    InstantiateColorEditor(i);
                }
                
                OnRestrictionChanged(m_isRestricted);
            }
            else
            {
                for (int i = m_colorEditors.Count - 1; i >= m_colorsDefaultNumber; i--)
                {
                    Destroy(m_colorEditors[i].gameObject);
                }

                // Destroy only takes effect at the end of the frame, so the entries are dropped
                // from the list here.
                m_colorEditors.RemoveRange(m_colorsDefaultNumber, m_colorEditors.Count-m_colorsDefaultNumber);
            }

        }

        /// <summary>
        /// Puts the panel in its restricted look, disables every editor and drops the paste
        /// subscriptions taken in OnActivation.
        /// </summary>
        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.RESTRICT);

            m_application.ColorTheme.GetColor(Theme.RESTRICT);
            
            foreach (var l_colorEditor in m_colorEditors)
            {
                l_colorEditor.SetInteractable(false);
            }

            m_application.DataModel.Managers.Models.PastColors -= SetColorsToColorEditors;
            m_application.DataModel.Managers.RigidBodies.PastColors -= SetColorsToColorEditors;
            m_application.DataModel.Managers.Drawings.PastColors -= SetColorsToColorEditors;
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            // Stored for OnToggleValueChange, which reapplies it to newly added editors.
            m_isRestricted = p_isRestricted;
            Theme l_theme = p_isRestricted ? Theme.RESTRICT : Theme.DEFAULT;
            m_componentBehaviour.SetMode(!p_isRestricted, l_theme);
            
            m_application.ColorTheme.GetColor(l_theme);

            foreach (ColorEditor l_colorEditor in m_colorEditors)
            {
                l_colorEditor.SetInteractable(!p_isRestricted);
            }

            
        }

        /// <summary>
        /// Used as each editor's Dialog factory: it opens a window named by CMD and returns the
        /// first IColorDialog among its content's children through p_content, which is null if
        /// there is none.
        /// </summary>
        private GARTATRO.RuntimeEditor.Dialog CreateSelectColorDialog(out IColorDialog p_content)
        {
            GARTATRO.RuntimeEditor.Dialog l_dialog = m_editor.CreateDialogWindow(CMD);
            l_dialog.HeaderText = "Select Color";

            p_content = l_dialog.Content.GetComponentInChildren<IColorDialog>();

            return l_dialog;
        }

        /// <summary>
        /// Only the slot's material is swapped; its colour is left unchanged.
        /// </summary>
        private void SetTransparentMaterial(int p_index)
        {
            SetMaterial(p_index, m_application.DataModel.Managers.Models.TransparentTriplanar);
        }

        private void OnColorPickerOpened(int p_index)
        {
            foreach (SceneEntity t_target in m_targets)
            {
                if (t_target is DrawingEntity == false)
                {
                    // Each colour picker opening switches the slot to the transparent material, so
                    // alpha changes show at once. This runs once for every target that is not a
                    // drawing, and SetMaterial covers all renderers that are not drawings each time.
                    SetTransparentMaterial(p_index);
                }
            }
        }
    }
}
