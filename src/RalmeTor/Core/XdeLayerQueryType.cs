/*
 * Holds an intersection query type and target layers, and can send the query type through an
 * injected UCLayerQueryType. Registration follows the same enabled-in-hierarchy check as the other
 * components. Only queryType is sent by UpdateQueryTypeAsync; layers and layerId are not passed.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde_types.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// This component is deprecated. It has never been implemented
    /// in the engine.
    /// </summary>
    [System.Obsolete]
    [AddComponentMenu("")]
    public class XdeLayerQueryType : XdeBehaviour
    {
        [Inject]
        UCLayerQueryType m_component;

        public XdeLayers layers;
        [Tooltip("This enum defines different flags used to configure intersection query.\nDefault value is INTERSECT_BOOL_MESH_QUERY.\nINTERSECT_BOOL_QUERY : Boolean query between composites.\nINTERSECT_BOOL_MESH_QUERY : Boolean query between triMeshes associated with composites.\nINTERSECT_EXACT_QUERY : All intersections between primitives are computed.\nINTERSECT_BOOL_OFFSET_QUERY : Boolean query between composites with dilated primitives.\nINTERSECT_BOOL_MESH_OFFSET_QUERY : Boolean query between triMeshes associated with composites with dilated primitives.\nINTERSECT_EXACT_OFFSET_QUERY : All intersections between dilated primitives are computed.\nINTERSECT_NO_QUERY : Empty type.")]
        public intersect_query_type queryType = intersect_query_type.INTERSECT_BOOL_MESH_QUERY;

        public int layerId = 0;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        private bool HasComponent
        {
            get { return m_component != null && m_component.ClientComponent != null; }
        }

        /// <summary>
        /// This wrapper discards the boolean result, so callers cannot tell whether the update was
        /// applied.
        /// </summary>
        public async void UpdateQueryType()
        {
            await UpdateQueryTypeAsync();
        }

        /// <summary>
        /// Short-circuits: without a client component it returns false and makes no call. Otherwise
        /// the result is the call's own boolean.
        /// </summary>
        public async Task<bool> UpdateQueryTypeAsync()
        {
            return HasComponent && await (m_component.ClientComponent.call_setQueryTypeAsync(queryType));
        }
    }
}
