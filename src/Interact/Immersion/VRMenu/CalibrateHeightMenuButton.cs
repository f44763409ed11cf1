/*
 * Ties a menu button to avatar height calibration. Start finds the AvatarIK under the owning
 * PlayerInfo when none is assigned, and each click has the avatar's XdeIdentity call
 * CalibrateAvatar with XdeRPCMode.All.
 */
using Interact.Immersion.Avatar;
using UnityEngine;
using UnityEngine.UI;

namespace Interact.Immersion.VRMenu
{
    
public class CalibrateHeightMenuButton : MonoBehaviour
{
    [SerializeField]
    private Button m_button;
    [SerializeField]
    private AvatarIK m_avatarIk;

    void Start()
    {
        if (m_avatarIk == null) m_avatarIk = GetComponentInParent<PlayerInfo>().GetComponentInChildren<AvatarIK>();
        m_button.onClick.AddListener(CalibrateHeight);
    }

    private void CalibrateHeight()
    {
        m_avatarIk.GetComponent<XdeNetwork.XdeIdentity>().CallRPC(m_avatarIk.CalibrateAvatar, XdeNetwork.XdeRPCMode.All);
    }    
}
}
