/*
 * Creates skeleton-related client components from a type string, returning a new instance when the
 * string matches one of six exact values and null for anything else. Its static constructor
 * registers a serializer for skeleton_tracker_state with the msgpack registry, and C# runs it once
 * before the first instance is created.
 */
using System;
using xde_types;
using xde.unity.math;
using almedor;

using xde_types.core;

namespace xde.client.core {
	public class skeletonModuleFactory : IModuleFactory
	{	

		static skeletonModuleFactory()
		{
			almedor.serialization.msgpack.ISerializer<skeleton_tracker_state> my_skeleton_tracker_state_serializer = new xde_types.core.xde_skeleton_tracker_state();
			almedor.serialization.msgpack.Registry.Register<skeleton_tracker_state>(my_skeleton_tracker_state_serializer);
		}
		public IClientComponent createComponent(String type, XdeClient client, Int64 id)
		{
			// String == is an ordinal, case-sensitive comparison, so "core/skeleton" falls through
			// every test and ends at return null.
			if (type == "core/Skeleton")
			{
				return new Skeleton(client, id);
			}
			if (type == "core/Humanoid")
			{
				return new Humanoid(client, id);
			}
			if (type == "core/SkeletonDevice")
			{
				return new SkeletonDevice(client, id);
			}
			if (type == "core/TransformSkeletonDevice")
			{
				return new TransformSkeletonDevice(client, id);
			}
			if (type == "core/FusionSkeletonDevice")
			{
				return new FusionSkeletonDevice(client, id);
			}
			if (type == "core/SkeletonTracker")
			{
				return new SkeletonTracker(client, id);
			}
			return null;
		}
	}


}
