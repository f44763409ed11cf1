using UnityEngine;
using RalmeTor.Ergo;
using RalmeTor.Core.Collision;

namespace Interact.Ergonomics
{
    /// <summary>
    /// Variant of the Interact Player display script component used for Xde Ergo projects.
    /// Additionally creates an local panel to display the information about the current cotation only if the PlayerInfo belongs to the player, not a puppet.
    /// </summary>
    public class PlayerInfoErgo : PlayerInfo
    {
        [SerializeField]
        private XdePostureCotation m_postureCotation;
        [SerializeField]
        private XdePostureCotationExporter m_postureCotationExporter;

        /// <summary>
        /// Class used to configure player color and accessories.
        /// </summary>
        /// <param name="p_playerID"></param>
        /// <param name="p_collisionGroup"></param>
        public override void Configure(int p_playerID, XdeCollisionGroup p_collisionGroup)
        {
            base.Configure(p_playerID, p_collisionGroup);
            // The panel is rebuilt on every Configure, so reconfiguring replaces the old panel and
            // does not add a second one.
            CreateErgoCotationPanel();
        }

        private void CreateErgoCotationPanel()
        {
            //Destroy panel if exists
            if (GameObject.Find("ErgoCotationPanel") != null)
            {
                // DestroyImmediate removes the old panel at once, so it cannot be confused with
                // the new one that gets the same name below.
                DestroyImmediate(GameObject.Find("ErgoCotationPanel"));
            }
            
            // Instantiate is given the result of Resources.Load with no check, and the cast gives
            // null if the instance is not a GameObject.
            var asset = Instantiate(Resources.Load("Prefabs/ErgoCotation")) as GameObject;
            if(asset != null)
            {
                asset.name = "ErgoCotationPanel";
                // The prefab must contain a child named XdePostureCotationPopup holding the popup
                // component, or this throws.
                var cotationComponents = asset.transform.Find("XdePostureCotationPopup")
                    .GetComponentInChildren<XdePostureCotationPopup>();
                cotationComponents.cotation = m_postureCotation;
                cotationComponents.cotationExporter = m_postureCotationExporter;   
            }
            
        }
    }
}
