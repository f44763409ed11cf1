/*
 * Holds display settings for one media step and raises MediaChanged whenever SceneEntity is set to
 * a different object. The event passes the new object with the current duration and hide flag.
 */
using System;
using UnityEngine;

namespace XRTwin.Data
{
    public class MediaStepHandler
    {
        private GameObject m_sceneEntity = null;

        #region Constructor Methods
        public MediaStepHandler()
        {
        }

        /// <summary>
        /// Fields are set directly here, so building from an IAsbMedia raises no event.
        /// </summary>
        public MediaStepHandler(IAsbMedia p_asbMedia)
        {
            DisplayDuration = p_asbMedia.DisplayDuration;
            HideWhenCompete = p_asbMedia.HideWhenCompete;
            this.m_sceneEntity = p_asbMedia.SceneEntity.ScenePart;
        }
        #endregion

        public float DisplayDuration { get; set; }
        public bool HideWhenCompete { get; set; }
        public GameObject SceneEntity
        {
            get => this.m_sceneEntity;
            set
            {
                // The event fires before the field changes, so handlers reading SceneEntity still
                // see the old object.
                if (value != this.m_sceneEntity)
                {
                    OnMediaChanged(value);
                }
                this.m_sceneEntity = value;
            }
        }
        public event Action<GameObject, float, bool> MediaChanged;
        protected virtual void OnMediaChanged(GameObject p_gameObject)
        {
            MediaChanged?.Invoke(p_gameObject, DisplayDuration, HideWhenCompete);
        }
    }
}
