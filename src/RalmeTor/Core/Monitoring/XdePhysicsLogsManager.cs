/*
 * Holds per-behaviour timing labels that the component fetches on request. The selected behaviours
 * are kept for selection only. FetchLabels stores the fetched labels into labels for display, and
 * FetchLabelsAsync returns them to callers that await the result.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Physics Logs Manager")]
    public class XdePhysicsLogsManager : XdeBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCPhysicsLogsManager m_component;

        [Inject]
        private void Register()
        {
            if(EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        public bool enabled = true;

        public XdeBehaviour[] selectedBehaviours; //selection (no effect on C# part)
        
        [ReadOnly]
        public string[] labels; //timings for each behaviour
        
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }
        
        /// <summary>
        /// Because the method is async void, the caller cannot await it; labels changes only when
        /// the fetch completes.
        /// </summary>
        public async void FetchLabels()
        {
            labels = await FetchLabelsAsync();
        }
        public async Task<string[]> FetchLabelsAsync()
        {
            return await m_component.GetLabels();
        }
    }
}
