// Stand-in for the Unity engine: ComputeShader. There is no GPU: kernels are found by name and
// dispatching runs nothing, so the buffers keep what was set in them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        readonly List<string> m_Kernels = new List<string>();

        public int FindKernel(string name)
        {
            if (!m_Kernels.Contains(name)) m_Kernels.Add(name);
            return m_Kernels.IndexOf(name);
        }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        public void SetTexture(int kernelIndex, string name, Texture texture) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}
