/*
 * Writes and reads a robot's structure: its root rigid body, a list of bodies each with a segment
 * name and three flags, and a semantic layer of female slots, male slots and runtime connections.
 * Every object reference is stored as the instance ID of a game object, with -1 for none, and
 * resolved on load through SceneSerializer.oldUidToNewGO. A reference is restored only if that map
 * already holds the ID. Serialize writes version 1, and Deserialize also accepts version 0, whose
 * layout differs only by a per-body list of initial positions.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;
using xde_types;
namespace RalmeTor.Studio.SerializerV7
{
	public class XdeRobotSerializer : SerializerV8.ComponentSerializer<XdeRobot>
	{
		/// <summary>
		/// This is the version Serialize writes. Readers for both version 1 and version 0 are kept
		/// below.
		/// </summary>
		private static int version = 1;
		public override int Size(XdeRobot robot)
		{
			int size = 0;
			size += xde_int.size(ref version);
			// References are measured the same way Serialize writes them: the game object's
			// instance ID, or -1 when the field is null.
			int uid = robot.root!=null?robot.root.gameObject.GetInstanceID():-1;
			size += xde_int.size(ref uid);
			int numBodies = robot.robotBodies.Length;
			size += xde_int.size(ref numBodies);
			// Each body adds a rigid body ID, a segment string, then three bools.
			for(int n=0; n<robot.robotBodies.Length; ++n) {
				int rigidBodyUid = robot.robotBodies[n].body!=null?robot.robotBodies[n].body.gameObject.GetInstanceID():-1;
				size += xde_int.size(ref rigidBodyUid);
				size += xde_string.size(ref robot.robotBodies[n].segment);
				size += xde_bool.size(ref robot.robotBodies[n].trimmed);
				size += xde_bool.size(ref robot.robotBodies[n].trimmed);
				size += xde_bool.size(ref robot.robotBodies[n].trimmed);
			}
			// Female and male slots each add a count, then for each slot a name string, a
			// displacement and the support's ID.
			int nFemaleSlot = robot.semanticLayer.femaleSlots.Length;
			size += xde_int.size(ref nFemaleSlot);
			foreach (var femaleSlot in robot.semanticLayer.femaleSlots) {
				size += xde_string.size(ref femaleSlot.name);
				size += xde_displacementf.size(ref femaleSlot.position);
				int supportUid = femaleSlot.support!=null?femaleSlot.support.gameObject.GetInstanceID():-1; 
				size += xde_int.size(ref supportUid);
			}
			int nMaleSlot = robot.semanticLayer.maleSlots.Length;
			size += xde_int.size(ref nMaleSlot);
			foreach (var maleSlot in robot.semanticLayer.maleSlots) {
				size += xde_string.size(ref maleSlot.name);
				size += xde_displacementf.size(ref maleSlot.position);
				int supportUid = maleSlot.support!=null?maleSlot.support.gameObject.GetInstanceID():-1; 
				size += xde_int.size(ref supportUid);
			}
			int nRuntimeConnection = robot.semanticLayer.maleSlots.Length;
			size += xde_int.size(ref nRuntimeConnection);
			// Each runtime connection adds its connector name and the child robot's ID.
			foreach (var runtimeConnection in robot.semanticLayer.runtimeConnections) {
				size += xde_string.size(ref runtimeConnection.connectorName);
				int supportUid = runtimeConnection.childRobot!=null?runtimeConnection.childRobot.gameObject.GetInstanceID():-1; 
				size += xde_int.size(ref supportUid);
			}
			return size; 
		}

		/// <summary>
		/// The layout is: version, root ID, body count and bodies, then female slots, male slots
		/// and runtime connections, each preceded by its count. The return value is the number of
		/// bytes written from the starting offset.
		/// </summary>
		public override int Serialize(byte[] dest, XdeRobot robot, int offset)
		{
			int ofs_orig = offset;
			offset += xde_int.serialize(dest, version, offset);
			offset += xde_int.serialize(dest, robot.root !=null?robot.root.gameObject.GetInstanceID():-1, offset);
			offset += xde_int.serialize(dest, robot.robotBodies.Length, offset);
			for(int n=0; n<robot.robotBodies.Length; ++n) {
				offset += xde_int.serialize(dest, robot.robotBodies[n].body!=null?robot.robotBodies[n].body.gameObject.GetInstanceID():-1, offset);
				offset += xde_string.serialize(dest, robot.robotBodies[n].segment, offset);
				offset += xde_bool.serialize(dest, robot.robotBodies[n].trimmed, offset);
				offset += xde_bool.serialize(dest, robot.robotBodies[n].frozen, offset);
				offset += xde_bool.serialize(dest, robot.robotBodies[n].weldedJoint, offset);
			}
			offset += xde_int.serialize(dest, robot.semanticLayer.femaleSlots.Length, offset);
			for(int n=0; n<robot.semanticLayer.femaleSlots.Length; ++n) {
				offset += xde_string.serialize(dest, robot.semanticLayer.femaleSlots[n].name, offset);
				offset += xde_displacementf.serialize(dest, robot.semanticLayer.femaleSlots[n].position, offset); 
				offset += xde_int.serialize(dest, robot.semanticLayer.femaleSlots[n].support!=null?robot.semanticLayer.femaleSlots[n].support.gameObject.GetInstanceID():-1, offset); 
			}
			offset += xde_int.serialize(dest, robot.semanticLayer.maleSlots.Length, offset);
			for(int n=0; n<robot.semanticLayer.maleSlots.Length; ++n) {
				offset += xde_string.serialize(dest, robot.semanticLayer.maleSlots[n].name, offset);
				offset += xde_displacementf.serialize(dest, robot.semanticLayer.maleSlots[n].position, offset);
				offset += xde_int.serialize(dest, robot.semanticLayer.maleSlots[n].support!=null?robot.semanticLayer.maleSlots[n].support.gameObject.GetInstanceID():-1,offset);
			}
			offset += xde_int.serialize(dest, robot.semanticLayer.runtimeConnections.Length, offset);
			for(int n=0; n<robot.semanticLayer.runtimeConnections.Length; ++n) {
				offset += xde_string.serialize(dest, robot.semanticLayer.runtimeConnections[n].connectorName, offset);
				offset += xde_int.serialize(dest, robot.semanticLayer.runtimeConnections[n].childRobot!=null?robot.semanticLayer.runtimeConnections[n].childRobot.gameObject.GetInstanceID():-1,offset);
			}
			return offset-ofs_orig;
		}
		/// <summary>
		/// Picks the reader by the leading version. An unknown version is logged and only the
		/// version field's bytes are counted, so the robot keeps its current fields.
		/// </summary>
		public override int Deserialize(byte[] src, XdeRobot value, int offset)
		{
			int ofs_orig = offset;
			int ser_version = -1;
			offset += xde_int.deserialize(src, ref ser_version, offset);
			// Version 1 is tested first because it is the layout Serialize produces.
			if (ser_version == 1) {
				offset += DeserializeV1(src, value, offset);
			} else if (ser_version == 0) {
				offset += DeserializeV0(src, value, offset);
			} else {
				Debug.LogError("Cannot deserialize XdeRobot : version " + ser_version + " not supported");
			}
			return offset-ofs_orig;
		}
		/// <summary>
		/// The version 0 layout matches version 1, except that each body is followed by a count and
		/// that many doubles, which are read into initialPosition.
		/// </summary>
		static int DeserializeV0(byte[] src, XdeRobot robot, int offset)
		{
			int ofs_orig = offset;
			int uid = -1;
			offset += xde_int.deserialize(src, ref uid, offset);
			// The root ID is looked up without a -1 check. An ID absent from the map leaves
			// robot.root unchanged, and GetComponent yields null when the new object has no
			// XdeRigidBody.
			if (SceneSerializer.oldUidToNewGO.ContainsKey(uid)) robot.root = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRigidBody>();
			int numBodies = 0;
			offset += xde_int.deserialize(src, ref numBodies, offset);
			// The body array is rebuilt with fresh entries, so any bodies the robot had before are
			// dropped.
			robot.robotBodies = new XdeRobot.XdeRobotBody[numBodies];
			for(int n=0; n<numBodies; ++n) {
				int rigidBodyUid = -1;
				robot.robotBodies[n] = new XdeRobot.XdeRobotBody();
				offset += xde_int.deserialize(src, ref rigidBodyUid, offset);
				if (SceneSerializer.oldUidToNewGO.ContainsKey(rigidBodyUid)) {
					GameObject go = SceneSerializer.oldUidToNewGO[rigidBodyUid];
					robot.robotBodies[n].body = go.GetComponent<XdeRigidBody>();
				}
				offset += xde_string.deserialize(src, ref robot.robotBodies[n].segment, offset);
				offset += xde_bool.deserialize(src, ref robot.robotBodies[n].trimmed, offset);
				offset += xde_bool.deserialize(src, ref robot.robotBodies[n].frozen, offset);
				offset += xde_bool.deserialize(src, ref robot.robotBodies[n].weldedJoint, offset);
				// For example, a count of 3 reads three doubles into a new 3-element
				// initialPosition, and a count of 0 leaves it empty.
				int numDof = 0;
				offset += xde_int.deserialize(src, ref numDof, offset);
				robot.robotBodies[n].initialPosition = new double[numDof];
				for(int j=0; j<numDof; ++j) {
					offset += xde_double.deserialize(src, ref robot.robotBodies[n].initialPosition[j], offset);
				}
			}
			// A new semantic layer replaces the old one, so slots and connections not present in
			// the data are gone after the load.
			robot.semanticLayer = new XdeRobot.SemanticLayer();
			int count = 0;
			offset += xde_int.deserialize(src, ref count, offset);
			robot.semanticLayer.femaleSlots = new XdeRobot.Slot[count];
			for(int n=0; n<count; ++n) {
				robot.semanticLayer.femaleSlots[n] = new XdeRobot.Slot();
				offset += xde_string.deserialize(src, ref robot.semanticLayer.femaleSlots[n].name, offset);
				offset += xde_displacementf.deserialize(src, ref robot.semanticLayer.femaleSlots[n].position, offset);
				// When the support ID read here is not a key in the map, the slot's support keeps
				// whatever value new Slot() gave it.
				int supportUid = 0;
				offset += xde_int.deserialize(src, ref supportUid, offset);
				if (SceneSerializer.oldUidToNewGO.ContainsKey(supportUid)) {
					robot.semanticLayer.femaleSlots[n].support = SceneSerializer.oldUidToNewGO[supportUid].GetComponent<XdeRigidBody>();
				}
			}
			// count is overwritten by each read, so here it carries the male slot count, and later
			// the connection count.
			offset += xde_int.deserialize(src, ref count, offset);
			robot.semanticLayer.maleSlots = new XdeRobot.Slot[count];
			for(int n=0; n<count; ++n) {
				robot.semanticLayer.maleSlots[n] = new XdeRobot.Slot();
				offset += xde_string.deserialize(src, ref robot.semanticLayer.maleSlots[n].name, offset);
				offset += xde_displacementf.deserialize(src, ref robot.semanticLayer.maleSlots[n].position, offset);
				int supportUid = 0;
				offset += xde_int.deserialize(src, ref supportUid, offset);
				if (SceneSerializer.oldUidToNewGO.ContainsKey(supportUid)) { 
					robot.semanticLayer.maleSlots[n].support = SceneSerializer.oldUidToNewGO[supportUid].GetComponent<XdeRigidBody>();
				}
			}
			offset += xde_int.deserialize(src, ref count, offset);
			robot.semanticLayer.runtimeConnections = new XdeRobot.RuntimeConnection[count];
			for(int n=0; n<robot.semanticLayer.runtimeConnections.Length; ++n) {
				robot.semanticLayer.runtimeConnections[n] = new XdeRobot.RuntimeConnection();
				offset += xde_string.deserialize(src, ref robot.semanticLayer.runtimeConnections[n].connectorName, offset);
				int robotUid = 0;
				offset += xde_int.deserialize(src, ref robotUid, offset);
				if (SceneSerializer.oldUidToNewGO.ContainsKey(robotUid)) {
					// Child robots resolve to the XdeRobot component on the remapped object, so
					// the child's ID must already be a key in the map.
					robot.semanticLayer.runtimeConnections[n].childRobot = SceneSerializer.oldUidToNewGO[robotUid].GetComponent<XdeRobot>();
				}
			}
			return offset-ofs_orig;
		}
		/// <summary>
		/// Reads the same fields as version 0 except initialPosition, which keeps whatever value
		/// the body was created with. This matches the layout Serialize writes.
		/// </summary>
		static int DeserializeV1(byte[] src, XdeRobot robot, int offset)
		{
			int ofs_orig = offset;
			int uid = -1;
			offset += xde_int.deserialize(src, ref uid, offset);
			// As in version 0, a root ID missing from the map leaves robot.root as it was.
			if (SceneSerializer.oldUidToNewGO.ContainsKey(uid)) robot.root = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRigidBody>();
			int numBodies = 0;
			offset += xde_int.deserialize(src, ref numBodies, offset);
			robot.robotBodies = new XdeRobot.XdeRobotBody[numBodies];
			for(int n=0; n<numBodies; ++n) {
				int rigidBodyUid = -1;
				robot.robotBodies[n] = new XdeRobot.XdeRobotBody();
				offset += xde_int.deserialize(src, ref rigidBodyUid, offset);
				if (SceneSerializer.oldUidToNewGO.ContainsKey(rigidBodyUid)) {
					GameObject go = SceneSerializer.oldUidToNewGO[rigidBodyUid];
					robot.robotBodies[n].body = go.GetComponent<XdeRigidBody>();
				}
				offset += xde_string.deserialize(src, ref robot.robotBodies[n].segment, offset);
				offset += xde_bool.deserialize(src, ref robot.robotBodies[n].trimmed, offset);
				offset += xde_bool.deserialize(src, ref robot.robotBodies[n].frozen, offset);
				// No initial-position count follows the three flags here, so the next bytes read
				// are the female slot count.
				offset += xde_bool.deserialize(src, ref robot.robotBodies[n].weldedJoint, offset);
			}
			robot.semanticLayer = new XdeRobot.SemanticLayer();
			int count = 0;
			offset += xde_int.deserialize(src, ref count, offset);
			robot.semanticLayer.femaleSlots = new XdeRobot.Slot[count];
			for(int n=0; n<count; ++n) {
				robot.semanticLayer.femaleSlots[n] = new XdeRobot.Slot();
				offset += xde_string.deserialize(src, ref robot.semanticLayer.femaleSlots[n].name, offset);
				offset += xde_displacementf.deserialize(src, ref robot.semanticLayer.femaleSlots[n].position, offset);
				int supportUid = 0;
				offset += xde_int.deserialize(src, ref supportUid, offset);
				if (SceneSerializer.oldUidToNewGO.ContainsKey(supportUid)) {
					robot.semanticLayer.femaleSlots[n].support = SceneSerializer.oldUidToNewGO[supportUid].GetComponent<XdeRigidBody>();
				}
			}
			offset += xde_int.deserialize(src, ref count, offset);
			robot.semanticLayer.maleSlots = new XdeRobot.Slot[count];
			for(int n=0; n<count; ++n) {
				robot.semanticLayer.maleSlots[n] = new XdeRobot.Slot();
				offset += xde_string.deserialize(src, ref robot.semanticLayer.maleSlots[n].name, offset);
				offset += xde_displacementf.deserialize(src, ref robot.semanticLayer.maleSlots[n].position, offset);
				int supportUid = 0;
				offset += xde_int.deserialize(src, ref supportUid, offset);
				if (SceneSerializer.oldUidToNewGO.ContainsKey(supportUid)) { 
					robot.semanticLayer.maleSlots[n].support = SceneSerializer.oldUidToNewGO[supportUid].GetComponent<XdeRigidBody>();
				}
			}
			// The connection count sets the array length, and the loop bound is taken from that
			// array, so exactly that many entries are read.
			offset += xde_int.deserialize(src, ref count, offset);
			robot.semanticLayer.runtimeConnections = new XdeRobot.RuntimeConnection[count];
			for(int n=0; n<robot.semanticLayer.runtimeConnections.Length; ++n) {
				robot.semanticLayer.runtimeConnections[n] = new XdeRobot.RuntimeConnection();
				offset += xde_string.deserialize(src, ref robot.semanticLayer.runtimeConnections[n].connectorName, offset);
				int robotUid = 0;
				offset += xde_int.deserialize(src, ref robotUid, offset);
				if (SceneSerializer.oldUidToNewGO.ContainsKey(robotUid)) {
					robot.semanticLayer.runtimeConnections[n].childRobot = SceneSerializer.oldUidToNewGO[robotUid].GetComponent<XdeRobot>();
				}
			}
			return offset-ofs_orig;
		}
	}
}
