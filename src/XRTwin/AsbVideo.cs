/*
 * Runs a video step. Activate shows the scene part, subscribes Complete to the player's MediaEnded
 * and starts playback. Completion stops the player, unsubscribes and leaves the part visible
 * unless HideWhenCompete is set. Disable stores the part's active state and stops the player, and
 * SetAtInitialState reapplies that state. Init must run first, with a VideoEntity, because every
 * member uses the cached entity.
 */
using UnityEngine;
using XRTwin.Data;
using RalmeTor.Assembly;

namespace XRTwin
{
    public class AsbVideo : XdeAsbStep, IAsbMedia
    {
        private VideoEntity m_videoEntity;
        private XRApplication m_application;

        public float DisplayDuration { get; set; }
        public bool HideWhenCompete { get; set; }
        public bool State { get; private set; }
        public SceneEntity SceneEntity { get; private set; }
        public int ScenePart { get; set; }
        public XdeAsbStep XdeAsb { get; private set; }
        public void Init(XRApplication p_application, SceneEntity p_sceneEntity)
        {
            m_application = p_application;
            SceneEntity = p_sceneEntity;
            ScenePart = p_sceneEntity.ScenePart.GetInstanceID();
            m_videoEntity = p_sceneEntity as VideoEntity;
            XdeAsb = this;
        }

        public void Disable()
        {
            if(m_videoEntity.ScenePart)
            {
                State = m_videoEntity.ScenePart.activeSelf;
                m_videoEntity.MediaPlayer.Stop();
            }
        }

        public override void Activate(bool p_delayed = false)
        {
            base.Activate(p_delayed);
            if (!p_delayed && m_videoEntity.ScenePart)
            {
                // Removing before adding keeps a single subscription across repeated activations,
                // so Complete runs once per playback end.
                m_videoEntity.MediaPlayer.MediaEnded -= Complete;
                m_videoEntity.MediaPlayer.MediaEnded += Complete;
                m_videoEntity.ScenePart.SetActive(true);
                m_videoEntity.MediaPlayer.Play();
                
            }
            else
            {
                // A delayed activation, or a missing scene part, completes immediately without
                // playing.
                Complete();
            }
        }

        public override void Complete()
        {
            // Cleanup happens only when the scene part exists, the same condition under which
            // Activate subscribed.
            base.Complete();
            if (m_videoEntity.ScenePart)
            {
                m_videoEntity.MediaPlayer.Stop();
                m_videoEntity.MediaPlayer.MediaEnded -= Complete;
                m_videoEntity.ScenePart.SetActive(!HideWhenCompete);
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();
            if (m_videoEntity.ScenePart)
            {
                m_videoEntity.MediaPlayer.Stop();
            }
        }

        public override void Reinitialise()
        {
            // Clears completion, then Deactivate stops playback; the scene part's active state is
            // left unchanged.
            Uncomplete();
            Deactivate();
        }

        public void SetAtInitialState()
        {
            if (m_videoEntity.ScenePart)
            {
                m_videoEntity.SetVisibility(State);
            }
        }
    }
}
