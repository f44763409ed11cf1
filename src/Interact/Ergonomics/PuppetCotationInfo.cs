/*
 * Builds a fresh puppet cotation panel from the Prefabs/ErgoPuppetCotation resource and points its
 * XdePostureCotationPopup at this component's cotation and exporter.
 */
using UnityEngine;
using RalmeTor.Ergo;

namespace Interact.Ergonomics
{
    public class PuppetCotationInfo : MonoBehaviour
    {
        [SerializeField] 
        private XdePostureCotation m_postureCotation;
        [SerializeField]
        private XdePostureCotationExporter m_postureCotationExporter;
        
        public void Configure()
        {
            //Destroy panel if exists
            var existingCotationPanel = GameObject.Find("PuppetCotationPanel");
            // A panel from an earlier call is destroyed immediately, so repeated Configure calls
            // leave one panel with this name.
            if (existingCotationPanel)
            {
                DestroyImmediate(existingCotationPanel);
            }
            
            var asset = Instantiate(Resources.Load("Prefabs/ErgoPuppetCotation")) as GameObject;
            if(asset != null)
            {
                asset.name = "PuppetCotationPanel";
                // Expects a child named XdePostureCotationPopup; the component may sit on it or
                // below it.
                var cotationComponents = asset.transform.Find("XdePostureCotationPopup")
                    .GetComponentInChildren<XdePostureCotationPopup>();
                cotationComponents.cotation = m_postureCotation;
                cotationComponents.cotationExporter = m_postureCotationExporter;    
            }
            
        }   
    }
}
