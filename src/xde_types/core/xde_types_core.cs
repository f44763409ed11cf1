/*
 * Declares the enumerations and small record classes that describe simulation settings and states,
 * plus serializers that turn four of the enums and four of the records into bytes. Each serializer
 * has two paths. The static size, serialize and deserialize methods work on a byte array and
 * return the number of bytes they handle, so callers can advance an offset. The instance Write and
 * Read methods work on a stream through Registry. Enum serializers store the member's integer
 * through xde_int. Record serializers emit an array header with the field count, then each field
 * through that field's own serializer, in one fixed order that size, serialize, deserialize, Write
 * and Read all repeat.
 */
using System;
using System.IO;
using xde.unity.math;
using xde_types;
using almedor.serialization.msgpack;
using nuint64_t = System.UInt64;
namespace xde_types.core {
	/// <summary>
	/// Members carry explicit integer values. Anything that stores an enum here as its integer
	/// depends on these numbers, so a new member should take a new value instead of renumbering the
	/// existing ones.
	/// </summary>
	public enum beam_attach_mode {
		start_node = 0,
		end_node = 1,
		node_index = 2,
		closest = 3,
		proportion = 4
	}
	public enum beam_configuration {
		straight = 0,
		displacements = 1
	}
	public enum beam_stiffness_computation_mode {
		material_layers = 0,
		user_defined_diagonal = 1
	}
	/// <summary>
	/// xde_limiter_mode writes this enum as its integer, so NO_LIMITER goes out as 0 and
	/// TIMESTEP_LIMITER as 2.
	/// </summary>
	public enum limiter_mode {
		NO_LIMITER = 0,
		VELOCITY_LIMITER = 1,
		TIMESTEP_LIMITER = 2
	}
	/// <summary>
	/// Maps limiter_mode to and from its integer. The byte-array methods reuse xde_int, so size and
	/// fixedSize are exactly those of an int holding the same number.
	/// </summary>
	public class xde_limiter_mode : almedor.serialization.msgpack.ISerializer<limiter_mode> {
		public static int size(ref limiter_mode value) {
		    // Copies the value into a local first, because xde_int.size takes its argument by ref
		    // and a cast expression cannot be passed by ref.
		    int d = (int)value;
		    return xde_int.size (ref d);
		}
		public static bool fixedSize { get { return xde_int.fixedSize; } }
		public static int serialize(byte[] dest, limiter_mode value, int offset) {
		    return xde_int.serialize (dest, (int)value, offset);
		}
		public static int deserialize(byte[] src, ref limiter_mode value, int offset) {
		    int d = 0;
		    // Reads an int at offset and casts it with no range check. A stored 5 becomes
		    // (limiter_mode)5, which matches no named member. The returned l is the byte count
		    // consumed, passed straight back to the caller.
		    int l = xde_int.deserialize (src, ref d, offset);
            value = (limiter_mode)d;
            return l;
		}
		/// <summary>
		/// The stream path is separate from the byte-array path: it goes through Registry.WriteEnum
		/// rather than xde_int.
		/// </summary>
		public void Write (System.IO.Stream dest, limiter_mode value) {
			Registry.WriteEnum<limiter_mode> (dest, value);
		}
		public void Read (System.IO.Stream src, ref limiter_mode value) {
			Registry.ReadEnum<limiter_mode> (src, ref value);
		}
		public limiter_mode DefaultValue() {
			return default_value();
		}	
		/// <summary>
		/// NO_LIMITER is 0, so this default also equals default(limiter_mode) and the value of an
		/// unset field.
		/// </summary>
		public static limiter_mode default_value() {
			return limiter_mode.NO_LIMITER;
		}
		/// <summary>
		/// Returns one fixed member, VELOCITY_LIMITER, on every call. It differs from
		/// default_value, so a value built from it can be told apart from a default one.
		/// </summary>
		public static limiter_mode random_value() {
		    return limiter_mode.VELOCITY_LIMITER;
		}
	}		
	public enum gvm_direct_solver {
		Skyline = 0,
		CSS = 1
	}
	/// <summary>
	/// Same integer mapping as xde_limiter_mode, applied to gvm_direct_solver. Skyline is written
	/// as 0 and CSS as 1.
	/// </summary>
	public class xde_gvm_direct_solver : almedor.serialization.msgpack.ISerializer<gvm_direct_solver> {
		public static int size(ref gvm_direct_solver value) {
		    int d = (int)value;
		    return xde_int.size (ref d);
		}
		public static bool fixedSize { get { return xde_int.fixedSize; } }
		public static int serialize(byte[] dest, gvm_direct_solver value, int offset) {
		    return xde_int.serialize (dest, (int)value, offset);
		}
		public static int deserialize(byte[] src, ref gvm_direct_solver value, int offset) {
		    int d = 0;
		    // The cast is unchecked here as well, so any integer read back becomes a
		    // gvm_direct_solver, named or not.
		    int l = xde_int.deserialize (src, ref d, offset);
            value = (gvm_direct_solver)d;
            return l;
		}
		public void Write (System.IO.Stream dest, gvm_direct_solver value) {
			Registry.WriteEnum<gvm_direct_solver> (dest, value);
		}
		public void Read (System.IO.Stream src, ref gvm_direct_solver value) {
			Registry.ReadEnum<gvm_direct_solver> (src, ref value);
		}
		public gvm_direct_solver DefaultValue() {
			return default_value();
		}	
		/// <summary>
		/// Skyline is 0, matching default(gvm_direct_solver).
		/// </summary>
		public static gvm_direct_solver default_value() {
			return gvm_direct_solver.Skyline;
		}
		public static gvm_direct_solver random_value() {
		    return gvm_direct_solver.CSS;
		}
	}		
	public enum collision_solver {
		LMD = 0,
		CDDIF = 1
	}
	public enum collision_mode {
		NONE = 0,
		CONTACT = 1,
		INTERFERENCE = 2
	}
	public enum contact_type {
		Signorini = 0,
		Coulomb = 1,
		CoulombContensou = 2
	}
	public enum contact_restitution_mode {
		NON_SMOOTH = 0,
		PENALTY = 1
	}
	/// <summary>
	/// Integer mapping for contact_restitution_mode. NON_SMOOTH round-trips as 0 and PENALTY as 1.
	/// </summary>
	public class xde_contact_restitution_mode : almedor.serialization.msgpack.ISerializer<contact_restitution_mode> {
		public static int size(ref contact_restitution_mode value) {
		    int d = (int)value;
		    return xde_int.size (ref d);
		}
		public static bool fixedSize { get { return xde_int.fixedSize; } }
		public static int serialize(byte[] dest, contact_restitution_mode value, int offset) {
		    return xde_int.serialize (dest, (int)value, offset);
		}
		public static int deserialize(byte[] src, ref contact_restitution_mode value, int offset) {
		    int d = 0;
		    int l = xde_int.deserialize (src, ref d, offset);
            value = (contact_restitution_mode)d;
            return l;
		}
		public void Write (System.IO.Stream dest, contact_restitution_mode value) {
			Registry.WriteEnum<contact_restitution_mode> (dest, value);
		}
		public void Read (System.IO.Stream src, ref contact_restitution_mode value) {
			Registry.ReadEnum<contact_restitution_mode> (src, ref value);
		}
		public contact_restitution_mode DefaultValue() {
			return default_value();
		}	
		/// <summary>
		/// NON_SMOOTH is 0, the same as an unset field, while random_value returns the other
		/// member, PENALTY.
		/// </summary>
		public static contact_restitution_mode default_value() {
			return contact_restitution_mode.NON_SMOOTH;
		}
		public static contact_restitution_mode random_value() {
		    return contact_restitution_mode.PENALTY;
		}
	}		
	/// <summary>
	/// Mutable record of a contact law between two named materials. xde_contact_law reads and
	/// writes its six fields in declaration order.
	/// </summary>
	public class contact_law {
		public contact_type type;
		public double friction;
		public double radius;
		public string materialA;
		public string materialB;
		public double compliance;
		/// <summary>
		/// Requires d to be a contact_law and every field to match by Equals. For the doubles,
		/// double.Equals treats NaN as equal to NaN, unlike ==.
		/// </summary>
		public override bool Equals(object d) {
			return (d is contact_law) && type.Equals (((contact_law)d).type) && friction.Equals (((contact_law)d).friction) && radius.Equals (((contact_law)d).radius) && materialA.Equals (((contact_law)d).materialA) && materialB.Equals (((contact_law)d).materialB) && compliance.Equals (((contact_law)d).compliance);
		}
		public override int GetHashCode() {
			// XOR of the field hashes, so equal fields give equal hashes. Changing a field changes
			// the hash, so an instance should not be changed while it sits in a hash set or is
			// used as a dictionary key.
			return 0 ^ type.GetHashCode () ^ friction.GetHashCode () ^ radius.GetHashCode () ^ materialA.GetHashCode () ^ materialB.GetHashCode () ^ compliance.GetHashCode ();
		}
		/// <summary>
		/// Two null references compare equal and one null against a non-null compares unequal. The
		/// casts to object make these checks use reference comparison, so they do not recurse into
		/// this operator.
		/// </summary>
		public static bool operator ==(contact_law l, contact_law r) {
            if ((object)l == null)
                return (object)r == null;
            if ((object)r == null)
                return false;
			// Compares field by field with ==, strings by content and doubles numerically. A law
			// with NaN friction is therefore not == to itself, even though Equals returns true for
			// it.
			return true && l.type == r.type && l.friction == r.friction && l.radius == r.radius && l.materialA == r.materialA && l.materialB == r.materialB && l.compliance == r.compliance;
		}
		public static bool operator !=(contact_law l, contact_law r) {
			return !(l == r);
		}
	}
	/// <summary>
	/// Byte-array and stream serializer for contact_law as a six-element array: type, friction,
	/// radius, materialA, materialB, compliance.
	/// </summary>
	public class xde_contact_law : almedor.serialization.msgpack.ISerializer<contact_law> {
		public static int size(ref contact_law _value) {
			// Gives the number of bytes serialize will write for this exact value: the six-element
			// header plus each field's encoded size. Size the destination buffer from this result
			// before calling serialize.
			return 0 + xsm_headers.headerSize3(6) + xde_contact_type.size (ref _value.type) + xde_double.size (ref _value.friction) + xde_double.size (ref _value.radius) + xde_string.size (ref _value.materialA) + xde_string.size (ref _value.materialB) + xde_double.size (ref _value.compliance);
		}

		/// <summary>
		/// Writes into dest starting at offset and returns the bytes written. The running total d
		/// places each field at offset + d. For example, if the header takes h bytes and type takes
		/// t, friction starts at offset + h + t.
		/// </summary>
		public static int serialize(byte[] dest, contact_law value, int offset) {
			int d = 0;
				   // The 6 is the number of fields written below. Adding a field means changing
				   // this count, the headerSize3 argument in size, the count in Write, and every
				   // read method together.
				   d += xsm_headers.serializeArrayHeader (dest, 6, offset + d);
				   d += xde_contact_type.serialize (dest, value.type, offset + d);
				   d += xde_double.serialize (dest, value.friction, offset + d);
				   d += xde_double.serialize (dest, value.radius, offset + d);
				   d += xde_string.serialize (dest, value.materialA, offset + d);
				   d += xde_string.serialize (dest, value.materialB, offset + d);
				   d += xde_double.serialize (dest, value.compliance, offset + d);
			return d;
		}

		/// <summary>
		/// Fills the fields of the existing object passed as _value, so the caller must pass an
		/// instance, not null. Returns the total bytes consumed from offset.
		/// </summary>
		public static int deserialize(byte[] src, ref contact_law _value, int offset) {
	         int d = 0;
	         int l = 0;
			   // The element count read into l is not compared with 6. Fields are taken by
			   // position, so the data must follow serialize's field order.
			   d += xsm_headers.deserializeArrayHeader (src, offset + d, ref l);
			   d += xde_contact_type.deserialize (src, ref _value.type, offset+d);
 			   d += xde_double.deserialize (src, ref _value.friction, offset+d);
 			   d += xde_double.deserialize (src, ref _value.radius, offset+d);
 			   d += xde_string.deserialize (src, ref _value.materialA, offset+d);
 			   d += xde_string.deserialize (src, ref _value.materialB, offset+d);
 			   d += xde_double.deserialize (src, ref _value.compliance, offset+d);

	         return d;
		}
		/// <summary>
		/// True only if every field's serializer reports a fixed size. The checks follow the field
		/// list one by one, so the double and string serializers are each tested more than once.
		/// </summary>
		public static bool fixedSize { get { 
			if (!xde_contact_type.fixedSize)
				return false;
			if (!xde_double.fixedSize)
				return false;
			if (!xde_double.fixedSize)
				return false;
			if (!xde_string.fixedSize)
				return false;
			if (!xde_string.fixedSize)
				return false;
			if (!xde_double.fixedSize)
				return false;
			return true;
		} }
		/// <summary>
		/// Builds a new instance on each call from each field serializer's default, so callers
		/// never share one default object.
		/// </summary>
		public static contact_law default_value() {
			return new contact_law () {
				type = xde_contact_type.default_value (),
				friction = xde_double.default_value (),
				radius = xde_double.default_value (),
				materialA = xde_string.default_value (),
				materialB = xde_string.default_value (),
				compliance = xde_double.default_value ()
			};
		}
		/// <summary>
		/// Fills each field from its serializer's random_value.
		/// </summary>
		public static contact_law random_value() {
			return new contact_law () {
				type = xde_contact_type.random_value (),
				friction = xde_double.random_value (),
				radius = xde_double.random_value (),
				materialA = xde_string.random_value (),
				materialB = xde_string.random_value (),
				compliance = xde_double.random_value ()
			};
		}
		/// <summary>
		/// Stream form of serialize. It writes the same six-element header and field order, and
		/// Registry dispatches each field by its C# type.
		/// </summary>
		public void Write (System.IO.Stream dest, contact_law value) {
			xsm_headers.WriteArrayHeader (6, dest);
			Registry.Write<contact_type> (dest, value.type);
			Registry.Write<double> (dest, value.friction);
			Registry.Write<double> (dest, value.radius);
			Registry.Write<string> (dest, value.materialA);
			Registry.Write<string> (dest, value.materialB);
			Registry.Write<double> (dest, value.compliance);
		}
		/// <summary>
		/// Consumes the header without using its count, then reads each field in place into value,
		/// which must already exist.
		/// </summary>
		public void Read (System.IO.Stream src, ref contact_law value) {
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<contact_type> (src, ref value.type);
			Registry.Read<double> (src, ref value.friction);
			Registry.Read<double> (src, ref value.radius);
			Registry.Read<string> (src, ref value.materialA);
			Registry.Read<string> (src, ref value.materialB);
			Registry.Read<double> (src, ref value.compliance);
			
		}
		/// <summary>
		/// Instance wrapper that lets the serializer interface reach the static default_value.
		/// </summary>
		public contact_law DefaultValue() {
			return default_value();
		}
	}		
	public enum contact_friction_law {
		FNone = 0,
		FCoulomb = 1,
		FCoulombContensou = 2
	}
	public enum contact_normal_law {
		NSignorini = 0,
		NCompliant = 1
	}
	public enum coupling_mode {
		POSITION = 0,
		VELOCITY = 1,
		POSITION_VELOCITY = 2,
		VELOCITY_INTEGRATED_POSITION = 3
	}
	public enum gvm_evolution {
		Dynamic = 0,
		QuasiStatic = 1
	}
	/// <summary>
	/// Pose plus a weight flag, serialized by xde_rigidbody_state as a two-element array with
	/// position first.
	/// </summary>
	public class rigidbody_state {
		public Displacement position;
		public bool weight_enabled;
		/// <summary>
		/// Compares position through Displacement's Equals and the flag through bool.Equals.
		/// </summary>
		public override bool Equals(object d) {
			return (d is rigidbody_state) && position.Equals (((rigidbody_state)d).position) && weight_enabled.Equals (((rigidbody_state)d).weight_enabled);
		}
		public override int GetHashCode() {
			return 0 ^ position.GetHashCode () ^ weight_enabled.GetHashCode ();
		}
		public static bool operator ==(rigidbody_state l, rigidbody_state r) {
            if ((object)l == null)
                return (object)r == null;
            if ((object)r == null)
                return false;
			return true && l.position == r.position && l.weight_enabled == r.weight_enabled;
		}
		public static bool operator !=(rigidbody_state l, rigidbody_state r) {
			return !(l == r);
		}
	}
	public class xde_rigidbody_state : almedor.serialization.msgpack.ISerializer<rigidbody_state> {
		public static int size(ref rigidbody_state _value) {
			// Header for two elements plus the encoded sizes of the pose and the flag, in the same
			// order serialize writes them.
			return 0 + xsm_headers.headerSize3(2) + xde_displacementf.size (ref _value.position) + xde_bool.size (ref _value.weight_enabled);
		}

		public static int serialize(byte[] dest, rigidbody_state value, int offset) {
			int d = 0;
				   d += xsm_headers.serializeArrayHeader (dest, 2, offset + d);
				   // The Displacement field is written with xde_displacementf. Read and Write
				   // instead go through Registry's handler for Displacement.
				   d += xde_displacementf.serialize (dest, value.position, offset + d);
				   d += xde_bool.serialize (dest, value.weight_enabled, offset + d);
			return d;
		}

		public static int deserialize(byte[] src, ref rigidbody_state _value, int offset) {
	         int d = 0;
	         int l = 0;
			   // As in the other record serializers, the element count read into l is ignored and
			   // the fields are read positionally.
			   d += xsm_headers.deserializeArrayHeader (src, offset + d, ref l);
			   d += xde_displacementf.deserialize (src, ref _value.position, offset+d);
 			   d += xde_bool.deserialize (src, ref _value.weight_enabled, offset+d);

	         return d;
		}
		public static bool fixedSize { get { 
			if (!xde_displacementf.fixedSize)
				return false;
			if (!xde_bool.fixedSize)
				return false;
			return true;
		} }
		public static rigidbody_state default_value() {
			return new rigidbody_state () {
				position = xde_displacementf.default_value (),
				weight_enabled = xde_bool.default_value ()
			};
		}
		public static rigidbody_state random_value() {
			return new rigidbody_state () {
				position = xde_displacementf.random_value (),
				weight_enabled = xde_bool.random_value ()
			};
		}
		/// <summary>
		/// Writes a two-element header, then position, then weight_enabled, matching serialize.
		/// </summary>
		public void Write (System.IO.Stream dest, rigidbody_state value) {
			xsm_headers.WriteArrayHeader (2, dest);
			Registry.Write<Displacement> (dest, value.position);
			Registry.Write<bool> (dest, value.weight_enabled);
		}
		/// <summary>
		/// Reads into the existing value, so value must be an instance before the call.
		/// </summary>
		public void Read (System.IO.Stream src, ref rigidbody_state value) {
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<Displacement> (src, ref value.position);
			Registry.Read<bool> (src, ref value.weight_enabled);
			
		}
		public rigidbody_state DefaultValue() {
			return default_value();
		}
	}		
	public enum wire_configuration {
		wc_straight = 0,
		wc_positions = 1
	}
	public enum wire_stiffness_computation_mode {
		ws_young = 0,
		ws_axial_stiffness = 1
	}
	public enum grasp_offset_mode {
		AUTO = 0,
		MINDIST = 1,
		CUSTOM = 2
	}
	/// <summary>
	/// Weld state: the welded flag plus a Twist velocity, serialized in that order as two elements.
	/// </summary>
	public class weld_joint_state {
		public bool welded;
		public Twist velocity;
		public override bool Equals(object d) {
			return (d is weld_joint_state) && welded.Equals (((weld_joint_state)d).welded) && velocity.Equals (((weld_joint_state)d).velocity);
		}
		public override int GetHashCode() {
			return 0 ^ welded.GetHashCode () ^ velocity.GetHashCode ();
		}
		public static bool operator ==(weld_joint_state l, weld_joint_state r) {
            if ((object)l == null)
                return (object)r == null;
            if ((object)r == null)
                return false;
			// Equality of velocity here depends on Twist's == operator, while Equals above uses
			// Twist's Equals.
			return true && l.welded == r.welded && l.velocity == r.velocity;
		}
		public static bool operator !=(weld_joint_state l, weld_joint_state r) {
			return !(l == r);
		}
	}
	public class xde_weld_joint_state : almedor.serialization.msgpack.ISerializer<weld_joint_state> {
		public static int size(ref weld_joint_state _value) {
			// Header for two elements plus the sizes of the bool and the Twist encoded by
			// xde_twistd.
			return 0 + xsm_headers.headerSize3(2) + xde_bool.size (ref _value.welded) + xde_twistd.size (ref _value.velocity);
		}

		/// <summary>
		/// Returns the bytes written from offset. welded comes before velocity, and deserialize
		/// relies on that order.
		/// </summary>
		public static int serialize(byte[] dest, weld_joint_state value, int offset) {
			int d = 0;
				   d += xsm_headers.serializeArrayHeader (dest, 2, offset + d);
				   d += xde_bool.serialize (dest, value.welded, offset + d);
				   d += xde_twistd.serialize (dest, value.velocity, offset + d);
			return d;
		}

		/// <summary>
		/// Needs a non-null _value because it assigns into its fields. Returns the bytes consumed.
		/// </summary>
		public static int deserialize(byte[] src, ref weld_joint_state _value, int offset) {
	         int d = 0;
	         int l = 0;
			   d += xsm_headers.deserializeArrayHeader (src, offset + d, ref l);
			   d += xde_bool.deserialize (src, ref _value.welded, offset+d);
 			   d += xde_twistd.deserialize (src, ref _value.velocity, offset+d);

	         return d;
		}
		public static bool fixedSize { get { 
			if (!xde_bool.fixedSize)
				return false;
			if (!xde_twistd.fixedSize)
				return false;
			return true;
		} }
		public static weld_joint_state default_value() {
			return new weld_joint_state () {
				welded = xde_bool.default_value (),
				velocity = xde_twistd.default_value ()
			};
		}
		public static weld_joint_state random_value() {
			return new weld_joint_state () {
				welded = xde_bool.random_value (),
				velocity = xde_twistd.random_value ()
			};
		}
		/// <summary>
		/// Stream form with the same order: the bool first, then the Twist through Registry.
		/// </summary>
		public void Write (System.IO.Stream dest, weld_joint_state value) {
			xsm_headers.WriteArrayHeader (2, dest);
			Registry.Write<bool> (dest, value.welded);
			Registry.Write<Twist> (dest, value.velocity);
		}
		public void Read (System.IO.Stream src, ref weld_joint_state value) {
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<bool> (src, ref value.welded);
			Registry.Read<Twist> (src, ref value.velocity);
			
		}
		public weld_joint_state DefaultValue() {
			return default_value();
		}
	}		
	public enum monitoring_filter {
		MONITORING_ALL = 0,
		MONITORING_BODY = 1,
		MONITORING_BODY_BODY = 2,
		MONITORING_GROUP = 3,
		MONITORING_GROUP_GROUP = 4
	}
	public enum monitoring_mode {
		NO_MONITORING = 0,
		ACTIVE_MONITORING = 1
	}
	public enum monitoring_type {
		MONITORING_CONTACT = 0,
		MONITORING_INTERFERENCE = 1,
		MONITORING_BOTH = 2
	}
	/// <summary>
	/// Tracked positions together with a base frame given as a Displacementd.
	/// </summary>
	public class skeleton_tracker_state {
		public vector_position_sensor_data positions;
		public Displacementd base_frame;
		public override bool Equals(object d) {
			return (d is skeleton_tracker_state) && positions.Equals (((skeleton_tracker_state)d).positions) && base_frame.Equals (((skeleton_tracker_state)d).base_frame);
		}
		public override int GetHashCode() {
			return 0 ^ positions.GetHashCode () ^ base_frame.GetHashCode ();
		}
		public static bool operator ==(skeleton_tracker_state l, skeleton_tracker_state r) {
            if ((object)l == null)
                return (object)r == null;
            if ((object)r == null)
                return false;
			return true && l.positions == r.positions && l.base_frame == r.base_frame;
		}
		public static bool operator !=(skeleton_tracker_state l, skeleton_tracker_state r) {
			return !(l == r);
		}
	}
	public class xde_skeleton_tracker_state : almedor.serialization.msgpack.ISerializer<skeleton_tracker_state> {
		public static int size(ref skeleton_tracker_state _value) {
			// The positions term varies with the value passed in, so compute the size per instance
			// before serializing it.
			return 0 + xsm_headers.headerSize3(2) + xde_vector_position_sensor_data.size (ref _value.positions) + xde_displacementd.size (ref _value.base_frame);
		}

		public static int serialize(byte[] dest, skeleton_tracker_state value, int offset) {
			int d = 0;
				   d += xsm_headers.serializeArrayHeader (dest, 2, offset + d);
				   d += xde_vector_position_sensor_data.serialize (dest, value.positions, offset + d);
				   d += xde_displacementd.serialize (dest, value.base_frame, offset + d);
			return d;
		}

		/// <summary>
		/// Reads positions, then base_frame, into the existing _value and returns the total bytes
		/// consumed.
		/// </summary>
		public static int deserialize(byte[] src, ref skeleton_tracker_state _value, int offset) {
	         int d = 0;
	         int l = 0;
			   d += xsm_headers.deserializeArrayHeader (src, offset + d, ref l);
			   d += xde_vector_position_sensor_data.deserialize (src, ref _value.positions, offset+d);
 			   d += xde_displacementd.deserialize (src, ref _value.base_frame, offset+d);

	         return d;
		}
		public static bool fixedSize { get { 
			if (!xde_vector_position_sensor_data.fixedSize)
				return false;
			if (!xde_displacementd.fixedSize)
				return false;
			return true;
		} }
		/// <summary>
		/// Builds a new instance from each field serializer's default.
		/// </summary>
		public static skeleton_tracker_state default_value() {
			return new skeleton_tracker_state () {
				positions = xde_vector_position_sensor_data.default_value (),
				base_frame = xde_displacementd.default_value ()
			};
		}
		public static skeleton_tracker_state random_value() {
			return new skeleton_tracker_state () {
				positions = xde_vector_position_sensor_data.random_value (),
				base_frame = xde_displacementd.random_value ()
			};
		}
		/// <summary>
		/// Two-element header, then positions and base_frame, in the same order as serialize.
		/// </summary>
		public void Write (System.IO.Stream dest, skeleton_tracker_state value) {
			xsm_headers.WriteArrayHeader (2, dest);
			Registry.Write<vector_position_sensor_data> (dest, value.positions);
			Registry.Write<Displacementd> (dest, value.base_frame);
		}
		public void Read (System.IO.Stream src, ref skeleton_tracker_state value) {
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<vector_position_sensor_data> (src, ref value.positions);
			Registry.Read<Displacementd> (src, ref value.base_frame);
			
		}
		public skeleton_tracker_state DefaultValue() {
			return default_value();
		}
	}		
	public enum persistence_mode {
		FILE = 0,
		RAM = 1,
		FILE_AND_RAM = 2
	}
	public enum mapped_joint_type {
		HINGE = 0,
		PRISMATIC = 1
	}
	public enum intersect_query_type {
		INTERSECT_BOOL_QUERY = 0,
		INTERSECT_BOOL_MESH_QUERY = 1,
		INTERSECT_EXACT_QUERY = 2,
		INTERSECT_BOOL_OFFSET_QUERY = 3,
		INTERSECT_BOOL_MESH_OFFSET_QUERY = 4,
		INTERSECT_EXACT_OFFSET_QUERY = 5,
		INTERSECT_NO_QUERY = 6
	}
	/// <summary>
	/// Tags a value's type. xde_variable_type writes it as the member's integer, so NO_TYPE is 0
	/// and UINT64 is 12.
	/// </summary>
	public enum variable_type {
		NO_TYPE = 0,
		BOOL = 1,
		FLOAT = 2,
		DOUBLE = 3,
		STRING = 4,
		INT8 = 5,
		UINT8 = 6,
		INT16 = 7,
		UINT16 = 8,
		INT32 = 9,
		UINT32 = 10,
		INT64 = 11,
		UINT64 = 12
	}
	/// <summary>
	/// Integer mapping for variable_type. As in the other enum serializers, deserialize casts
	/// whatever int it reads.
	/// </summary>
	public class xde_variable_type : almedor.serialization.msgpack.ISerializer<variable_type> {
		public static int size(ref variable_type value) {
		    int d = (int)value;
		    return xde_int.size (ref d);
		}
		public static bool fixedSize { get { return xde_int.fixedSize; } }
		public static int serialize(byte[] dest, variable_type value, int offset) {
		    return xde_int.serialize (dest, (int)value, offset);
		}
		public static int deserialize(byte[] src, ref variable_type value, int offset) {
		    int d = 0;
		    int l = xde_int.deserialize (src, ref d, offset);
            value = (variable_type)d;
            return l;
		}
		public void Write (System.IO.Stream dest, variable_type value) {
			Registry.WriteEnum<variable_type> (dest, value);
		}
		public void Read (System.IO.Stream src, ref variable_type value) {
			Registry.ReadEnum<variable_type> (src, ref value);
		}
		public variable_type DefaultValue() {
			return default_value();
		}	
		public static variable_type default_value() {
			// NO_TYPE is 0, the same as an unset variable_type field.
			return variable_type.NO_TYPE;
		}
		public static variable_type random_value() {
		    // Returns BOOL on every call, not a randomly chosen member.
		    return variable_type.BOOL;
		}
	}		
	public enum performance_timer_data {
		TIME_STEP = 0,
		CD_TIME = 1,
		VM_SOLVER = 2,
		CONTACT_POINTS = 3
	}
}
