/*
 * Shows the application's build version in a UI text once, when the component starts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class About : MonoBehaviour
    {
        [SerializeField] private Text m_buildVersion;

        void Start()
        {
            m_buildVersion.text = "Version : " + Application.version;
        }
    }
}
