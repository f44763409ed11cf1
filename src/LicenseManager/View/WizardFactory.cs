/*
 * Builds one wizard view per configured LicenseValidator under a content parent when the object
 * starts. Start calls Init, which requires m_content and clears its existing children. Init then
 * instantiates the prefab for each validator, parents it and calls InitService on its
 * ILicenseWizard. Finally it raises Refreshed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using LicenseManager.Core;

namespace LicenseManager.View
{
    /// <summary>
    /// Manager of Wizard Prefab representing the licens eused by a LicenseValidator
    /// </summary>
    public class WizardFactory : MonoBehaviour
    {
        [SerializeField]
        private Transform m_content;           //!< content parent of all wizard
        [SerializeField]
        private GameObject m_wizardPrefab;      //!< Wizard prefab
        [SerializeField]
        private LicenseValidator[] m_validators;             //!< Handle of licenses

        public event Action Refreshed;

        // - UNITY METHODS

        private void Start()
        {
            Init();
        }

        private void OnDestroy()
        {
        }

        // - CONFIGURATION METHODS

        private void Init()
        {
            // Required check
            if (m_content == null) throw new ArgumentNullException("m_content", "[" + GetType().Name + "] Required field missing");
            
            RefreshWizards();
            OnRefreshed();
        }

        // - PRIVATE METHODS


        private void OnRefreshed()
        {
            Refreshed?.Invoke();
        }

        private void RefreshWizards()
        {
            ClearAllWizards();
            // Validators are handled in array order, so their wizards appear under m_content in
            // that order.
            foreach (LicenseValidator l_service in m_validators)
            {
                InstantiateWizard(l_service);
            }
        }

        private void ClearAllWizards()
        {
            foreach (Transform l_child in m_content)
            {
                // Unity's Destroy takes effect at the end of the frame, so the old children still
                // exist while the new wizards are being added.
                Destroy(l_child.gameObject);
            }
        }

        private void InstantiateWizard(LicenseValidator p_validator)
        {
            // Fill configuration
            GameObject l_wizard = Instantiate(m_wizardPrefab, Vector3.zero, Quaternion.identity);
            ILicenseWizard l_view = l_wizard.GetComponent<ILicenseWizard>();
            // If the prefab has no ILicenseWizard component, the error is logged and that
            // validator gets no initialised view.
            if (l_view == null)
            {
                Debug.LogError("Prefab " + m_wizardPrefab.name + " isn't a valid ILicenseWizard");
                return;
            }

            // Passing false keeps the prefab's local layout values under the new parent. The
            // canvas update then runs before InitService, so the view's layout is current when it
            // is initialised.
            l_wizard.transform.SetParent(m_content, false);
            Canvas.ForceUpdateCanvases();

            l_view.InitService(p_validator);
        }
    }
}
