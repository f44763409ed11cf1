/*
 * Raycast settings; the defaults skip point clouds and mask out layer 2.
 */
namespace XRTwin
{
    public class RaycastOptions
    {
        public bool DetectPcl;
        public int LayerMask;
        
        public RaycastOptions()
        {
            DetectPcl = false;
            LayerMask = ~(1 << 2);
        }
    }
}
