/*
 * Turns input provider axes into navigation of a focused tree view. Update moves the selection,
 * repeating while an axis is held, and LateUpdate expands, collapses or climbs to the parent when
 * a horizontal button goes down.
 */
using Battlehub.UIControls;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public class TreeViewInput : MonoBehaviour
    {
        [SerializeField]
        private InputProvider m_inputProvider = null;
        [SerializeField]
        private TreeView m_treeView = null;

        /// <summary>
        /// Shared by vertical and horizontal navigation, replaced on each button-down and cleared
        /// when both axes rest near zero.
        /// </summary>
        private Repeater m_repeater;
        private Repeater m_horizontalScrollRepeater;

        private void Update()
        {
            if (m_treeView.IsFocused)
            {
                // Vertical input wins: while it is nonzero, horizontal input is ignored here.
                if (!Mathf.Approximately(m_inputProvider.VerticalAxis, 0))
                {
                    if (m_inputProvider.IsVerticalButtonDown)
                    {
                        // Built only on the press frame, and reused on later frames of the same
                        // hold.
                        m_repeater = new Repeater(Time.time, 0, 0.4f, 0.05f, () =>
                        {
                            // A negative axis selects the next item, a positive one the previous.
                            if (m_inputProvider.VerticalAxis < 0)
                            {
                                m_treeView.SelectNext();
                            }
                            else
                            {
                                m_treeView.SelectPrevious();
                            }
                        });
                    }

                    if (m_repeater != null)
                    {
                        m_repeater.Repeat(Time.time);
                    }
                }
                else if (!Mathf.Approximately(m_inputProvider.HorizontalAxis, 0))
                {
                    if (m_inputProvider.IsHorizontalButtonDown)
                    {
                        m_repeater = new Repeater(Time.time, 0, 0.4f, 0.05f, () =>
                        {
                            m_treeView.SelectHorizontally(m_inputProvider.HorizontalAxis);
                        });
                    }

                    if (m_repeater != null)
                    {
                        m_repeater.Repeat(Time.time);
                    }
                }
                else
                {
                    // Dropping the repeater means a new hold needs a fresh button-down before
                    // anything repeats.
                    m_repeater = null;
                }
            }
        }

        private void LateUpdate()
        {
            // Acts only on the button-down frame, so a held key expands or collapses once.
            if (m_treeView.IsFocused && m_inputProvider.IsHorizontalButtonDown)
            {
                float hAxis = m_inputProvider.HorizontalAxis;
                if (hAxis < 0)
                {
                    // Left on an expanded item collapses it, and on any other item selects its
                    // parent.
                    if (m_treeView.IsExpanded(m_treeView.SelectedItem))
                        m_treeView.Collapse(m_treeView.SelectedItem);                        
                    else
                        m_treeView.SelectParentInHierarchy();
                }
                else if (hAxis > 0)
                {
                    m_treeView.Expand(m_treeView.SelectedItem);
                }
            }
        }
    }
}
