/*
 * Saves and restores an XdeRobotConfiguration as a version, two object references stored as Unity
 * instance ids, a segment name string and six doubles. A reference is written as the referenced
 * GameObject's instance id, or as -1 when the field is null. On load the id is looked up in
 * SceneSerializer.oldUidToNewGO to find the GameObject recreated for it. Size, Serialize and
 * DeserializeV0 must list the fields in the same order for the offsets to line up.
 */
using UnityEngine;
using RalmeTor.Robots;
using RalmeTor.Studio;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV7
{
	/// <summary>
	/// Class XdeRobotConfigurationSerializer
	/// </summary>
	public class XdeRobotConfigurationSerializer : ComponentSerializer<XdeRobotConfiguration>
	{
		/*****************************************************************************************
		 * 										SERIALIZER VERSIONING
		 * 
		 * BEWARE: if you need a new version, regenerate serialization method and modify
		 *         serialization/deserialization code accordingly to version number.
		 *         Don't forget to update version macro Xde_SCENESERIALIZER_VERSION in SceneSerializer.cs file (core library).
		 */
		/// <summary>
		///		Serializer version.
		/// </summary>
		private static int version = 0;

		public override int Size (XdeRobotConfiguration robot)
		{
			int size = 0;
			
			// version
			size += xde_int.size (ref version);
			
			// Size encodes the same id that Serialize will write, so a null target still costs one
			// int, which holds -1.
			int target = robot.target != null? robot.target.gameObject.GetInstanceID (): -1;
			size += xde_int.size (ref target);

            int gripperSupport = robot.gripperSupport != null ? robot.gripperSupport.gameObject.GetInstanceID() : -1;
            size += xde_int.size(ref gripperSupport);
			
			size += xde_string.size (ref robot.segmentName);
			size += xde_double.size (ref robot.kt);
			size += xde_double.size (ref robot.kr);
			size += xde_double.size (ref robot.bt);
			size += xde_double.size (ref robot.br);
			size += xde_double.size (ref robot.forceFactor);
			size += xde_double.size (ref robot.speedFactor);
			
			return size;
		}
		
		public override int Serialize (byte[] dest, XdeRobotConfiguration conf, int offset)
		{
			int writeStartOffset = offset;
			
			// serialize version
			offset += xde_int.serialize (dest, version, offset);
			
			// The id of the target's GameObject is stored, not the id of the component.
			// DeserializeV0 then fetches an XdeRigidBody from the matching new GameObject.
			int target = conf.target != null? conf.target.gameObject.GetInstanceID (): -1;
			offset += xde_int.serialize (dest, target, offset);
			
			int gripperSupport = conf.gripperSupport != null? conf.gripperSupport.gameObject.GetInstanceID (): -1;
			offset += xde_int.serialize (dest, gripperSupport, offset);
			
			offset += xde_string.serialize (dest, conf.segmentName, offset);
			// The six doubles follow the name in this fixed order: kt, kr, bt, br, forceFactor,
			// speedFactor.
			offset += xde_double.serialize (dest, conf.kt, offset);
			offset += xde_double.serialize (dest, conf.kr, offset);
			offset += xde_double.serialize (dest, conf.bt, offset);
			offset += xde_double.serialize (dest, conf.br, offset);
			offset += xde_double.serialize (dest, conf.forceFactor, offset);
			offset += xde_double.serialize (dest, conf.speedFactor, offset);
			
			return offset - writeStartOffset;
		}

		public override int Deserialize (byte[] src, XdeRobotConfiguration value, int offset)
		{
			int readStartOffset = offset;
			
			// deserialize version
			int persistedVersion = -1;
			offset += xde_int.deserialize (src, ref persistedVersion, offset);
			
			// Only layout 0 is known. Other versions log an error, leave value untouched and
			// return just the byte count of the version field.
			if (persistedVersion == 0) {
				offset += DeserializeV0 (src, value, offset);
			}
			else {
				Debug.LogError ("Cannot deserialize XdeRobotConfiguration : version " + persistedVersion + " not supported");
			}
			
			return offset - readStartOffset;
		}
		
		private static int DeserializeV0 (byte[] src, XdeRobotConfiguration conf, int offset)
		{
			int readStartOffset = offset;
			
			// deserialize target and gripper support ids
			int uid = -1;
			
			offset += xde_int.deserialize (src, ref uid, offset);
			// The lookup is skipped when the id is -1 or has no entry in the map. In either case
			// conf.target keeps whatever it held before this call.
			if (uid != -1 && SceneSerializer.oldUidToNewGO.ContainsKey(uid)) {
				conf.target = SceneSerializer.oldUidToNewGO [uid].GetComponent<RalmeTor.Core.XdeRigidBody> ();
			}
			
			// uid is reused. The read always overwrites it, so the -1 initial value only matters as
			// the "no reference" marker written by Serialize.
			offset += xde_int.deserialize (src, ref uid, offset);
			if (uid != -1 && SceneSerializer.oldUidToNewGO.ContainsKey(uid)) {
				// The second id is resolved to an XdeRobot on the mapped GameObject. If that
				// object has no such component, GetComponent returns null and gripperSupport
				// becomes null.
				conf.gripperSupport = SceneSerializer.oldUidToNewGO [uid].GetComponent<XdeRobot> ();
			}
			
			offset += xde_string.deserialize (src, ref conf.segmentName, offset);
			offset += xde_double.deserialize (src, ref conf.kt, offset);
			offset += xde_double.deserialize (src, ref conf.kr, offset);
			offset += xde_double.deserialize (src, ref conf.bt, offset);
			offset += xde_double.deserialize (src, ref conf.br, offset);
			offset += xde_double.deserialize (src, ref conf.forceFactor, offset);
			offset += xde_double.deserialize (src, ref conf.speedFactor, offset);
			
			return offset - readStartOffset;
		}
	}
}
