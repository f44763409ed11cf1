/*
 * Sends a layer id and query type to the client, linking the layer matrix only when the layers
 * behaviour is enabled in the hierarchy.
 */
using UnityEngine;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    public class UCLayerQueryType : UnityComponent<IntersectQueryType, XdeLayerQueryType>
    {

        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.layers))
            {
                m_icc.layer_matrix = m_behaviour.layers.LayerMatrix.ClientComponent;
            }
            m_icc.p_layer_id = m_behaviour.layerId;
            m_icc.p_query_type = m_behaviour.queryType;
        }
    }
}
