/*
 * Moves each rigid body found on a tagged layer of a layer matrix onto a new layer of its own, and
 * puts it back on the tagged layer when the application quits. SeparateLayers runs from Awake. For
 * each tag entry it scans the scene's XdeRigidBody components and adds one layer per matching
 * body. It then repoints that body's reference to the new layer and copies the tagged layer's
 * interactions onto the new layers. CleanLayers reverses this using the bodies recorded per entry,
 * so it depends on SeparateLayers having run on the same tag entries.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Assembly;

namespace RalmeTor.Assembly
{
   
    [System.Obsolete("This component is obsolete. Use XdeAsbGroupSepartor instead.")]
    [AddComponentMenu("XDE/Assembly/Xde Asb Layer Separator")]
    [System.Serializable]
    public class XdeAsbLayerSepartor : MonoBehaviour
    {
        /// <summary>
        /// Each entry names a layer matrix and a layer index in it; only bodies referencing that
        /// exact pair are separated.
        /// </summary>
        public XdeLayersTag layersTag;

        /// <summary>
        /// One inner list per tag entry, same index, holding the bodies separated for it; the list
        /// is created once per call of SeparateLayers.
        /// </summary>
        private List<List<XdeBody>> separatedBodies;

        /// <summary>
        /// Separation happens before any Start, and the quitting hook is what later triggers the
        /// restore.
        /// </summary>
        private void Awake()
        {
            SeparateLayers();
            Application.quitting += Quit;
        }

        private void OnDestroy()
        {
            Application.quitting -= Quit;
        }

        private void Quit()
        {
            CleanLayers();
        }

        public void SeparateLayers()
        {
            separatedBodies = new List<List<XdeBody>>();
            for (int i = 0; i < layersTag.refs.Count; i++)
            {
                separatedBodies.Add(new List<XdeBody>());
                List<int> lastLayers = new List<int>();
                XdeLayers lastLayerMat = layersTag.refs[i].matrix;
                // An entry with no matrix still got its empty inner list above, which keeps the
                // indices aligned with CleanLayers.
                if (lastLayerMat!=null)
                {
                    //First, find the layers to be separated
                    foreach (XdeRigidBody r in FindObjectsOfType<XdeRigidBody>())
                    {
                        if (r.layers.refs.Count > 0)
                        {
                            for (int k = 0; k < r.layers.refs.Count; k++)
                            {
                                if (r.layers.refs[k].matrix == lastLayerMat)
                                {
                                    if(r.layers.refs[k].layer== layersTag.refs[i].layer)
                                    {
                                        //Change the layer name to avoid specific cases where two same layers exist
                                        string layerName = r.name;
                                        int l = 0;
                                        // AddLayer returns false while the name is refused, so the
                                        // body name is tried, then name_0, name_1 and so on; the
                                        // accepted layer is then the matrix's last index.
                                        while (!lastLayerMat.AddLayer(layerName))
                                        {                                   
                                            layerName = r.name + "_" + l++;
                                        }
                                        lastLayerMat.RegisterBody(r, lastLayerMat.layers.Count - 1);

                                        //Update body layers references and introduce new layer
                                        var xdeLayerReference = new XdeLayerRef();
                                        // The new indices are kept in creation order, so
                                        // lastLayers[0] is the lowest one.
                                        lastLayers.Add(lastLayerMat.layers.Count - 1);
                                        xdeLayerReference.layer = lastLayerMat.layers.Count - 1;
                                        xdeLayerReference.matrix = lastLayerMat;

                                        // The matching reference is replaced by one pointing at
                                        // the new layer, and RegisterLayers re-applies the body's
                                        // references.
                                        r.layers.refs.RemoveAt(k);
                                        r.layers.refs.Add(xdeLayerReference);

                                        r.RegisterLayers();
                                        separatedBodies[i].Add(r);
                                    }                                
                                }
                            }
                        }
                    }
                    if(lastLayers.Count>0)
                    {
                        //Introduce new layer in layer matrix
                        for (int p = 0; p < lastLayers[0]; p++)
                        {
                            // Each layer below the first new one, except the tagged layer, gets
                            // toward every new layer the interaction it had with the tagged layer.
                            // Example: tagged layer 2 with new layers 5 and 6 copies (p, 2) to (p,
                            // 5) and (p, 6) for p = 0, 1, 3, 4.
                            if (layersTag.refs[i].layer != p)
                            {
                                for (int j = 0; j < lastLayers.Count; j++)
                                {
                                    LayerInterInfo toRecopyLayer = lastLayerMat.GetLayerInteraction(p, layersTag.refs[i].layer);
                                    lastLayerMat.SetLayerInteraction(p, lastLayers[j], toRecopyLayer.interaction, toRecopyLayer.monitoring);
                                }
                            }
                        }
                    }
                    {
                        // Each pair of new layers receives the tagged layer's interaction with
                        // itself, so the bodies still meet each other as when they shared it. New
                        // layers 5, 6, 7 give pairs (5,6), (5,7), (6,7); with fewer than two new
                        // layers nothing is set.
                        LayerInterInfo toCopyInter = lastLayerMat.GetLayerInteraction(layersTag.refs[i].layer, layersTag.refs[i].layer);
                        for (int j = 0; j < lastLayers.Count; j++)
                        {
                            for (int k = (j+1); k < lastLayers.Count; k++)
                            {
                                lastLayerMat.SetLayerInteraction(lastLayers[j], lastLayers[k], toCopyInter.interaction, toCopyInter.monitoring);
                            }
                        }
                    }
                }
            }
        }

        public void CleanLayers()
        {
            for (int i = 0; i < layersTag.refs.Count; i++)
            {
                XdeLayers lastLayerMat = layersTag.refs[i].matrix;
                // Only the bodies recorded for this entry by SeparateLayers are restored.
                foreach (XdeBody xdeBody in separatedBodies[i])
                {
                    for (int j = 0; j < xdeBody.layers.refs.Count; j++)
                    {
                        if(xdeBody.layers.refs[j].matrix == lastLayerMat)
                        {
                            // The first reference on this matrix is swapped back to the tag's own
                            // reference, and the layer it pointed at is then removed from the
                            // matrix.
                            int rej = xdeBody.layers.refs[j].layer;
                            // The appended tag ref has the same matrix, so the loop stops here
                            // rather than meet it again.
                            xdeBody.layers.refs.RemoveAt(j);
                            xdeBody.layers.refs.Add(layersTag.refs[i]);
                            xdeBody.RegisterLayers();
                            lastLayerMat.RemoveLayer(rej);
                            break;
                        }
                    }
                }
            }
            separatedBodies.Clear();
        }
    }
}
