/*
 * Shows whether a rigid body is asleep, which the component reports through SetAsleep, by tinting
 * the body's renderers and drawing a scene-view icon. Initialize caches the mesh renderers under
 * targetBody together with their original material colors. Awake tries it first, and SetAsleep
 * retries until it succeeds. SetAsleep compares the new state and the showColor flag with the
 * previous call so that colors are written only on a change.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Rigid Body Sleep Monitor")]
    public class XdeRigidBodySleepMonitor : XdeBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCRigidBodySleepMonitor m_component;
        public XdeRigidBody targetBody;

        [Inject]
        private void Register()
        {
            if(EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        [ReadOnly]
        public bool isAsleep;
        
        public bool showIcon; //icon "zzz" that can be disabled (such as in r&d setups)
        public bool showColor; //change the color of the body to blue if sleeping
        public Color asleepColor = Color.blue;
        /// <summary>
        /// Original colors, one array per renderer in the same order as meshRenderers and one entry
        /// per material.
        /// </summary>
        private List<Color[]> baseColors;
        private MeshRenderer[] meshRenderers;
        private bool wasAsleep;
        private bool wasShowingColor;
        private bool initialized = false;
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        void Reset()
        {
            targetBody = GetComponent<XdeRigidBody>();
        }
        void Awake() //grab mesh renderers and original colors for blend
        {
            initialized = Initialize();
        }
        bool Initialize()
        {
            // Fails while there is no target body; SetAsleep then returns until one is set.
            if (targetBody == null)
                return false;

            // Renderers are taken from under targetBody, which need not be this object.
            meshRenderers = targetBody.GetComponentsInChildren<MeshRenderer>();
            baseColors = new List<Color[]>(meshRenderers.Length);
            foreach (var mr in meshRenderers)
            {
                Color[] colors = new Color[mr.materials.Length]; //likely 1
                for (int j = 0; j < colors.Length; ++j)
                    colors[j] = mr.materials[j].color;
                baseColors.Add(colors);
            }
            initialized = true;
            return true;
        }
        public void SetAsleep(bool zzz)
        {
            // Lazy retry covers a target body assigned after Awake.
            if (!initialized && !Initialize()) return;
            if (showColor)
            {
                // Waking restores the cached original colors.
                if (wasAsleep && !zzz) //was asleep, now lit
                    for (int i = 0; i < meshRenderers.Length; ++i)
                    {
                        var mr = meshRenderers[i];
                        var colors = baseColors[i];
                        for (int j = 0; j < mr.materials.Length; ++j)
                            mr.materials[j].color = colors[j];
                    }
                // Paints when falling asleep or when showColor is turned on while already asleep.
                // Example: true, true paints once; turning showColor on during the second call
                // paints then.
                if ((!wasAsleep || !wasShowingColor) && zzz) //was not showing color as asleep
                    for (int i = 0; i < meshRenderers.Length; ++i)
                    {
                        var mr = meshRenderers[i];
                        for (int j = 0; j < mr.materials.Length; ++j)
                            mr.materials[j].color = asleepColor;
                    }
                wasShowingColor = true;
            }
            else if (wasShowingColor) //unless the original colors has been restored already
            {
                if (wasAsleep)
                    for (int i = 0; i < meshRenderers.Length; ++i)
                    {
                        var mr = meshRenderers[i];
                        var colors = baseColors[i];
                        for (int j = 0; j < mr.materials.Length; ++j)
                            mr.materials[j].color = colors[j];
                    }
                wasShowingColor = false;
            }
            // The current state is saved so the next call compares against it.
            wasAsleep = zzz;
            isAsleep = zzz;
        }
        void OnDrawGizmos()
        {
            if (isAsleep && showIcon)
                Gizmos.DrawIcon(transform.position, "zzz.png");
        }
    }
}
