/*
 * Drives an audio step in an assembly sequence. Init binds it to a scene entity. Activate starts
 * the entity's media player and hooks MediaEnded to Complete, and Deactivate or Reinitialise stop
 * playback. Disable stores whether the scene part was active into State, and SetAtInitialState
 * later reapplies that visibility. Init must run first, because every other member dereferences
 * the cached audio entity.
 */
using UnityEngine;
using XRTwin.Data;
using RalmeTor.Assembly;

namespace XRTwin
{
    public class AsbAudio : XdeAsbStep, IAsbMedia
    {
        private AudioEntity m_audioEntity;
        private XRApplication m_application;

        public float DisplayDuration { get; set; }
        public bool HideWhenCompete { get; set; }
        public bool State { get; private set; }
        public SceneEntity SceneEntity { get; private set; }
        public int ScenePart { get; set; }
        public XdeAsbStep XdeAsb { get; private set; }
        /// <summary>
        /// Expects an AudioEntity; the as-cast leaves the field null for any other entity type.
        /// ScenePart keeps only the instance id of the entity's GameObject.
        /// </summary>
        public void Init(XRApplication p_application, SceneEntity p_sceneEntity)
        {
            m_application = p_application;
            SceneEntity = p_sceneEntity;
            ScenePart = p_sceneEntity.ScenePart.GetInstanceID();
            m_audioEntity = p_sceneEntity as AudioEntity;
            XdeAsb = this;
        }

        public void Disable()
        {
            // Unity's overloaded bool check treats a missing or destroyed scene part as false, so
            // these guards skip the player entirely in that case.
            if(m_audioEntity.ScenePart)
            {
                // Captured before stopping so SetAtInitialState can restore the same visibility.
                State = m_audioEntity.ScenePart.activeSelf;
                m_audioEntity.MediaPlayer.Stop();
            }
        }

        public override void Activate(bool p_delayed = false)
        {
            base.Activate(p_delayed);
            if (!p_delayed && m_audioEntity.ScenePart)
            {
                // Any earlier subscription is removed first and Complete unsubscribes this handler,
                // so each activation holds exactly one subscription that is removed once the media ends.
                m_audioEntity.MediaPlayer.MediaEnded -= Complete;
                m_audioEntity.MediaPlayer.MediaEnded += Complete;
                m_audioEntity.MediaPlayer.Play();
                
            }
            else
            {
                // A delayed activation, or one with no scene part, finishes at once without
                // playing.
                Complete();
            }
        }

        public override void Complete()
        {
            m_audioEntity.MediaPlayer.MediaEnded -= Complete;
            base.Complete();
        }

        public override void Deactivate()
        {
            base.Deactivate();
            if (m_audioEntity.ScenePart)
            {
                m_audioEntity.MediaPlayer.Stop();
            }
        }

        public override void Reinitialise()
        {
            Uncomplete();
            Deactivate();
        }

        public void SetAtInitialState()
        {
            if (m_audioEntity.ScenePart)
            {
                m_audioEntity.SetVisibility(State);
            }
        }
    }
}
