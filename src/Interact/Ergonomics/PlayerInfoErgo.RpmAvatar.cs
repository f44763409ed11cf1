/*
 * Player variant that adds the ergonomics components on top of the base player. Starting avatar
 * sync turns them on and avatar destruction turns them off; SetErgoComponentActive toggles the
 * body handles, the ergonomic menu, the visual, the IK and the calibration together.
 * ConfigureAvatar refreshes the human model and scales the ergonomic avatar from the left foot
 * height. It then shows only the human model, runs the base setup, and starts calibration in
 * sensor rig mode.
 */
using Interact.Immersion.Avatar;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor;
using RalmeTor.Human;

namespace Interact.Ergonomics
{
    public class PlayerInfoErgo : PlayerInfo
    {
        [SerializeField]
        private XdeHumanManager xdeHumanManager;

        [SerializeField]
        private GameObject m_avatarErgo;

        [SerializeField]
        private ErgoCalibration m_ergoCalibration;

        [SerializeField]
        private ErgoVisual m_ergoVisual;

        [SerializeField]
        private AvatarIK m_avatarIK;

        [SerializeField]
        private GameObject m_uiMenuErgo;

        [SerializeField]
        private GameObject m_ergonomicsBodyHandles;

        [SerializeField]
        private Transform m_eyeErgo;

        [SerializeField]
        private XdeFullBody m_bodyErgo;

        [SerializeField]
        private Transform m_handLeftErgo;

        [SerializeField]
        private Transform m_handRightErgo;

        public Transform RPMAvatar => avatar.transform;

        public override void StartUserAvatarSynchro()
        {
            base.StartUserAvatarSynchro();

            SetErgoComponentActive(true);
        }

        public override void StopUserAvatarSynchro()
        {
            // Overrides the base version entirely and only stops the shared RpmRigSynSend sender,
            // and only when activeInHierarchy is true.
            if (activeInHierarchy)
            {
                RpmRigSynSend.I.StopSending();
            }
        }

        public override void OnAvatarDestroyed()
        {
            SetErgoComponentActive(false);
        }

        public void SetErgoComponentActive(bool p_active)
        {
            m_ergonomicsBodyHandles.SetActive(p_active);
            m_uiMenuErgo.SetActive(p_active);
            m_ergoVisual.enabled = p_active;
            m_avatarIK.enabled = p_active;
            m_ergoCalibration.enabled = p_active;
        }

        public override async Task ConfigureAvatar()
        {
            await xdeHumanManager.UpdateUserAsync();

            // Scale is the left foot's Y divided by 1.62 for the woman skin or 1.72 otherwise; for
            // example, a foot Y of 1.72 on the second branch gives a scale of 1.0.
            if (xdeHumanManager.gameObject.GetComponentInChildren<RPMHumanSkinning>().isWoman)
                m_avatarErgo.transform.localScale = Vector3.one * (Body.FootPosition(Side.left).y / 1.62f);
            else
                m_avatarErgo.transform.localScale = Vector3.one * (Body.FootPosition(Side.left).y / 1.72f);

            xdeHumanManager.ShowOnly();

            await base.ConfigureAvatar();

            // The calibration task is not awaited, so ConfigureAvatar completes independently of
            // it. The ?. operator checks only for a true null reference, not for a destroyed Unity
            // object.
            if (RPMMode.rigMode == RigMode.sensor)
                m_ergoCalibration?.StartCalibration();
        }
    }
}
