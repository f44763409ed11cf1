using UnityEngine;

namespace XRTwin.Pcl.UI
{
    /// <summary>
    /// Estimates how many points the GPU can hold from the reported video memory size.
    /// </summary>
    public static class HardwareDependentPointBudget
    {
        /// <summary>
        /// The point budget is a hardware-dependent metric that represents
        /// the capability of the hardware to render a certain amount of points.
        /// It is determined by the utilized graphics RAM obtained from <see cref="SystemInfo"/>.
        /// </summary>
        public static uint Budget
        {
            get
            {
                // convert MBYTE to BYTE
                const long conv = 1000000;
                // Uses decimal megabytes, so 1024 MB gives 1,024,000,000 bytes and 32,000,000
                // points at 32 bytes each.
                long graphicsBytes = SystemInfo.graphicsMemorySize * conv;

                // bytes ber render vertex
                const ulong bytes_per_vertex = 32;

                // 1GB Graphics RAM => ~ 33.554.432 points
                uint points = (uint)Mathf.Clamp((ulong)graphicsBytes / bytes_per_vertex, 0, uint.MaxValue);
                    
                // The result is clamped into uint range, and a memory size of zero gives a budget
                // of zero.
                return points;
            }

        }
    }
}
