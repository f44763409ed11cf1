/*
 * Wraps one part's Transform so that its web-service duplicate copy count can be read and written
 * through WebserviceManager, keeping no state beyond the transform handler.
 */
using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin.Data
{
    public class PartSourceHandler
    {
        private readonly ITransformHandler m_transformHandler;
        
        public ITransformHandler TransformHandler
        {
            get { return m_transformHandler; }
        }

        public PartSourceHandler(ITransformHandler p_transformHandler)
        {
            m_transformHandler = p_transformHandler;
        }
        
        public int DuplicateNumCopies
        {
            get { return WebserviceManager.GetPartWSDuplicateNumCopies(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSDuplicateNumCopies(m_transformHandler.Transform, value); }
        }
    }
}
