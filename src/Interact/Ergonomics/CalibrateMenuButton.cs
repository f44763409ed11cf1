/*
 * Wires a UI button to start calibration for the player it sits under. Start fills any reference
 * the inspector left empty by going up to the parent PlayerInfo and down into its children, then
 * registers Calibrate as the click handler. A click prefers the ergonomic calibration and falls
 * back to an avatar IK calibration broadcast to all peers.
 */
using Interact.Immersion.Avatar;
using UnityEngine;
using UnityEngine.UI;
using XdeNetwork;

namespace Interact.Ergonomics
{
    public class CalibrateMenuButton : MonoBehaviour
    {
        [SerializeField]
        private Button m_button;

        [SerializeField]
        private ErgoCalibration m_ergoCalibration;

        [SerializeField]
        private AvatarIK m_avatarIk;

        void Start()
        {
            if (m_ergoCalibration == null)
            {
                // Expects a PlayerInfo above this object that has an ErgoCalibration somewhere
                // below it.
                m_ergoCalibration = GetComponentInParent<PlayerInfo>().GetComponentInChildren<ErgoCalibration>();
            }
            if (m_avatarIk == null)
            {
                m_avatarIk = GetComponentInParent<PlayerInfo>().GetComponentInChildren<AvatarIK>();
            }
            m_button.onClick.AddListener(Calibrate);
        }

        private async void Calibrate()
        {
            // Unity's implicit bool conversion treats a destroyed component as false, so a
            // destroyed ErgoCalibration also falls through to the IK branch.
            if(m_ergoCalibration)
            {
                // ErgoCalibration's finish callback sets enabled to false, so this turns it back
                // on before each new run.
                m_ergoCalibration.enabled = true;
                await m_ergoCalibration.StartCalibration();
            }
            else if(m_avatarIk)
            {
                // The IK calibration method is invoked as an RPC on every peer through the
                // avatar's XdeIdentity.
                m_avatarIk.GetComponent<XdeIdentity>().CallRPC(m_avatarIk.CalibrateAvatar, XdeRPCMode.All);
            }

        }
    }
}
