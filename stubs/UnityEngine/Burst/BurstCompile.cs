// Stand-in for the Unity package Unity.Burst: BurstCompile marks a job for Burst's native compiler; here the job runs
// as the C# it is written in.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public class BurstCompileAttribute : Attribute { }
}
