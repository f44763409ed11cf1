/*
 * Fills a LauncherGridController found among this object's children with twenty generated
 * LauncherItemData entries, once. Update keeps searching for the controller each frame until it
 * appears, then assigns the list to its Model.Data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.XRSuite.Launcher
{
    public class TestGridView : MonoBehaviour
    {
        LauncherGridController m_gridView;
        List<LauncherItemData> m_items;
        bool m_init = false;

        void Start()
        {
            m_gridView = GetComponentInChildren<LauncherGridController>();
        }

        void Update()
        {
            if(m_gridView == null)
            {
                m_gridView = GetComponentInChildren<LauncherGridController>();
            }

            if (m_gridView != null && !m_init)
            {
                // Set before filling, so the list is built and assigned only on the first frame a
                // controller is found.
                m_init = true;

                m_items = new List<LauncherItemData>();

                for (int i = 0; i < 20; i++)
                {
                    m_items.Add(new LauncherItemData("Data Item " + i, "Toto " + i, "Description blablabla " + i, "Tag1; Tag2; Tag" + i,
                        new DateTime(2021, 09, 07)));
                }

                m_gridView.Model.Data = m_items;
            }
        }
    }
}
