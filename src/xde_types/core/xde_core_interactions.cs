using System;
using System.IO;
using System.Linq;
using almedor.serialization.msgpack;
using UnityEngine;

namespace xde_types.core
{
	/// <summary>
	/// Top-level message holding the layer-layer interactions to compute. Its serializer writes it
	/// as a one-member msgpack array wrapping the list.
	/// </summary>
	public class layer_interaction_list
	{
		// a list of all layer-layer interactions to compute
		public  XSMList<layer_interaction> interactions;
		/// <summary>
		/// Compares the lists element by element. Both sides must have a non-null list, since
		/// SequenceEqual is called on this instance's list directly.
		/// </summary>
		public override bool Equals(System.Object d)
		{
			return d is layer_interaction_list
			&& (interactions.SequenceEqual(((layer_interaction_list)d).interactions));
		}

		public override int GetHashCode()
		{
			return 0
				^ interactions.GetHashCode();

		}	
		/// <summary>
		/// Two nulls are equal and a single null is unequal. Past those checks, only the list
		/// references are compared, not their contents.
		/// </summary>
		public static  bool operator == (layer_interaction_list l, layer_interaction_list r)
		{
			if((object)l == null){
				return (object)r == null;
			} else if((object)r == null) 
			{
				return false;
			}
			return (object)l.interactions == (object)r.interactions;
		}
		public static  bool operator != (layer_interaction_list l, layer_interaction_list r)
		{
			return !(l == r);
		}
	}



	public class xde_layer_interaction_list: almedor.serialization.msgpack.ISerializer<layer_interaction_list>
	{
		/// <summary>
		/// Returns the exact byte count that serialize writes for this value. Use it to size the
		/// destination buffer before calling serialize.
		/// </summary>
		public static int size(ref layer_interaction_list _value){
			int s = 0;
			// The outer array header always holds one member, the interactions list.
			s += almedor.serialization.msgpack.xsm_headers.headerSize3(1); // count memebers
			// A null list adds nothing past the outer header.
			if (_value.interactions != null){
				s += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.interactions.Count);
				if (_value.interactions.Count > 0){ // optimize fixed sized messages by removing the loop needed to determine the size of the elements
					// When every element has the same encoded size, the first element is measured
					// once and multiplied. For example, 3 elements of 40 bytes add 120 bytes with
					// no loop.
					if (xde_layer_interaction.fixedSize){
						var v = _value.interactions[0];
						s += _value.interactions.Count * xde_layer_interaction.size(ref v);
					} else {
						// message type layer_interaction is not fixed size, likely to contain strings
						for(int i = 0;i < _value.interactions.Count; i++){
							var v = _value.interactions[i];
							s += xde_layer_interaction.size(ref v);
						}
					}
				}
			}			
			return s;
		}

		
		/// <summary>
		/// Writes the outer header, the list header, then each element in order, and returns the
		/// bytes written. The dest buffer must hold at least size(ref value) bytes from offset on.
		/// The list must be non-null, because its Count is read here.
		/// </summary>
		public static int serialize(byte[] dest, layer_interaction_list value, int offset)
		{	// serialve a value into a destination byte buffer
			int n = 0;
			// The member count written here must match headerSize3(1) in size and the single
			// member read back in deserialize.
			n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset+n); // num members
		// serialize object with 1 arguments
				n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.interactions.Count, offset+n); // num members in vector			
				for(int i_interactins = 0; i_interactins < value.interactions.Count; i_interactins++){
					n+=  xde_layer_interaction.serialize(dest, value.interactions[i_interactins], offset+n);
				}
			return n;
		}

		/// <summary>
		/// Reads in place into _value, reusing any existing list and elements, and returns the
		/// bytes consumed. The outer member count is read only to step past its header.
		/// </summary>
		public static int deserialize(byte[] src, ref layer_interaction_list _value, int offset){
			int n = 0;
			int num_members = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+n, ref num_members);
			int num_layer_interaction = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+ n, ref num_layer_interaction);
			// Every element takes at least one byte, so a count above the bytes left cannot be
			// real. This check rejects it, and any negative count, before anything is allocated.
			// For example, with a 100-byte buffer, offset 10 and 4 header bytes read, at most 86
			// elements are accepted.
			if(num_layer_interaction < 0 || num_layer_interaction > src.Length - (offset + n))
				throw new IndexOutOfRangeException("element count exceeds the remaining buffer");
			// With no list yet, one is built at the exact count and every slot is filled with a
			// default. The element deserializers then have objects to write into.
			if(_value.interactions == null)
			{
				_value.interactions= new XSMList<layer_interaction>(num_layer_interaction);
				for(int new_id = 0; new_id < num_layer_interaction; new_id++){
					_value.interactions[new_id] = xde_layer_interaction.default_value();
				}
			}
			else if(_value.interactions.Capacity < num_layer_interaction)
			{
				int last_capacity = _value.interactions.Capacity;
				_value.interactions.Capacity = num_layer_interaction;
				for(int new_id = last_capacity; new_id < num_layer_interaction; new_id++){
					_value.interactions[new_id] = xde_layer_interaction.default_value();
				}
			}
			// Count is set only after capacity covers it, so every index below Count holds an
			// object.
			_value.interactions.Count = num_layer_interaction;
			for(int i_interactins = 0; i_interactins < num_layer_interaction; i_interactins++){
				// Elements are decoded through Data by reference, so each nested object and its
				// own lists are refilled rather than replaced.
				n+=  xde_layer_interaction.deserialize(src, ref _value.interactions.Data[i_interactins], offset+n);
			}

			return n;
		}

		/// <summary>
		/// Always false, because the list length varies at runtime. Containers of this type must
		/// take the per-element loop when sizing.
		/// </summary>
		public static bool fixedSize {
			get {
			// message type layer_interaction_list is not fixed size as it contains members of runtime size
				return false;
			}
		}


		/// <summary>
		/// The list starts empty rather than null, so serialize and Write can be called on a
		/// default value straight away.
		/// </summary>
		public static layer_interaction_list default_value( ){
			return new layer_interaction_list{
				interactions = new XSMList<layer_interaction>()};
		}

		/// <summary>
		/// Always builds exactly 3 random elements, giving test data a non-empty, predictable
		/// length.
		/// </summary>
		public static layer_interaction_list random_value(){
			layer_interaction_list randomValue = new layer_interaction_list();
			int len_interactions = 3;
			randomValue.interactions = new XSMList<layer_interaction>(len_interactions);
			for(int n=0;n < len_interactions;n++)
				randomValue.interactions.Add(xde_layer_interaction.random_value());
			return randomValue;
		}

		/// <summary>
		/// Stream form of serialize. The header count of 1 and the member order must match Read.
		/// </summary>
		public void Write(System.IO.Stream dest, layer_interaction_list value)
		{
			// writing a stream
			xsm_headers.WriteArrayHeader(1 , dest);
			// a variant member
				Registry.Write(dest, value.interactions);
		} 

		/// <summary>
		/// Reads the header, then the members in the same order Write emits them.
		/// </summary>
		public void Read(System.IO.Stream src, ref layer_interaction_list value)
		{
			xsm_headers.ReadArrayHeader(src);
			// a variant member
				Registry.Read(src, ref value.interactions);
		}

		public layer_interaction_list DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// One contact between bodies i and j. Every member has a fixed encoded size, so the whole
	/// message is fixed size whenever the member serializers are.
	/// </summary>
	public class contact_point
	{
		// location on body i
		public  UnityEngine.Vector3 a_i;
		// location on body j
		public  UnityEngine.Vector3 a_j;
		// normal on i
		public  UnityEngine.Vector3 n_i;
		// normal on j
		public  UnityEngine.Vector3 n_j;
		// contact gap
		public  float gap;
		// normal force
		public  float n_force;
		// tangential axis on i
		public  UnityEngine.Vector3 t_1i;
		// second tangential axis on i
		public  UnityEngine.Vector3 t_2i;
		// tangential force on i in direction t_1i and t_2i
		public  UnityEngine.Vector2 t_force;
		public  bool impactsHappened; // bool, if any impacts happened on this contact
		public  double energyLossInImpacts; // double, the total energy loss caused by impacts on this contact (Nms)
		/// <summary>
		/// Uses each member's Equals. For float and double this treats NaN as equal to NaN, unlike
		/// the == operator below.
		/// </summary>
		public override bool Equals(System.Object d)
		{
			return d is contact_point
			&& (a_i.Equals(((contact_point)d).a_i))
			 && (a_j.Equals(((contact_point)d).a_j))
			 && (n_i.Equals(((contact_point)d).n_i))
			 && (n_j.Equals(((contact_point)d).n_j))
			 && (gap.Equals(((contact_point)d).gap))
			 && (n_force.Equals(((contact_point)d).n_force))
			 && (t_1i.Equals(((contact_point)d).t_1i))
			 && (t_2i.Equals(((contact_point)d).t_2i))
			 && (t_force.Equals(((contact_point)d).t_force))
			 && (impactsHappened.Equals(((contact_point)d).impactsHappened))
			 && (energyLossInImpacts.Equals(((contact_point)d).energyLossInImpacts));
		}

		public override int GetHashCode()
		{
			return 0
				^ a_i.GetHashCode()
				^ a_j.GetHashCode()
				^ n_i.GetHashCode()
				^ n_j.GetHashCode()
				^ gap.GetHashCode()
				^ n_force.GetHashCode()
				^ t_1i.GetHashCode()
				^ t_2i.GetHashCode()
				^ t_force.GetHashCode()
				^ impactsHappened.GetHashCode()
				^ energyLossInImpacts.GetHashCode();

		}	
		/// <summary>
		/// Compares member by member with ==, so a NaN in any float or double field makes two
		/// otherwise identical points unequal.
		/// </summary>
		public static  bool operator == (contact_point l, contact_point r)
		{
			if((object)l == null){
				return (object)r == null;
			} else if((object)r == null) 
			{
				return false;
			}
			return true
				&& l.a_i == r.a_i
				&& l.a_j == r.a_j
				&& l.n_i == r.n_i
				&& l.n_j == r.n_j
				&& l.gap == r.gap
				&& l.n_force == r.n_force
				&& l.t_1i == r.t_1i
				&& l.t_2i == r.t_2i
				&& l.t_force == r.t_force
				&& l.impactsHappened == r.impactsHappened
				&& l.energyLossInImpacts == r.energyLossInImpacts;
		}
		public static  bool operator != (contact_point l, contact_point r)
		{
			return !(l == r);
		}
	}



	public class xde_contact_point: almedor.serialization.msgpack.ISerializer<contact_point>
	{
		/// <summary>
		/// Eleven members, each of fixed size, so the result does not depend on the values. This is
		/// what lets containers multiply the size of one point by the count.
		/// </summary>
		public static int size(ref contact_point _value){
			int s = 0;
			s += almedor.serialization.msgpack.xsm_headers.headerSize3(11); // count memebers
			s += xde_vector3f.size(ref _value.a_i); // nested fixed size types
			s += xde_vector3f.size(ref _value.a_j); // nested fixed size types
			s += xde_vector3f.size(ref _value.n_i); // nested fixed size types
			s += xde_vector3f.size(ref _value.n_j); // nested fixed size types
			s += xde_float.size(ref _value.gap); // nested fixed size types
			s += xde_float.size(ref _value.n_force); // nested fixed size types
			s += xde_vector3f.size(ref _value.t_1i); // nested fixed size types
			s += xde_vector3f.size(ref _value.t_2i); // nested fixed size types
			s += xde_vector2f.size(ref _value.t_force); // nested fixed size types
			s += xde_bool.size(ref _value.impactsHappened); // nested fixed size types
			s += xde_double.size(ref _value.energyLossInImpacts); // nested fixed size types
			return s;
		}

		
		/// <summary>
		/// Member order here defines the wire layout. The size, deserialize, Write and Read methods
		/// must list the members in this same order.
		/// </summary>
		public static int serialize(byte[] dest, contact_point value, int offset)
		{	// serialve a value into a destination byte buffer
			int n = 0;
			n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 11, offset+n); // num members
				n+= xde_vector3f.serialize(dest, value.a_i, offset+n); // serialize access member
				n+= xde_vector3f.serialize(dest, value.a_j, offset+n); // serialize access member
				n+= xde_vector3f.serialize(dest, value.n_i, offset+n); // serialize access member
				n+= xde_vector3f.serialize(dest, value.n_j, offset+n); // serialize access member
				n+= xde_float.serialize(dest, value.gap, offset+n); // serialize access member
				n+= xde_float.serialize(dest, value.n_force, offset+n); // serialize access member
				n+= xde_vector3f.serialize(dest, value.t_1i, offset+n); // serialize access member
				n+= xde_vector3f.serialize(dest, value.t_2i, offset+n); // serialize access member
				n+= xde_vector2f.serialize(dest, value.t_force, offset+n); // serialize access member
				n+= xde_bool.serialize(dest, value.impactsHappened, offset+n); // serialize access member
				n+= xde_double.serialize(dest, value.energyLossInImpacts, offset+n); // serialize access member
			return n;
		}

		/// <summary>
		/// Fields are read strictly in serialize order. The member count is read only to advance
		/// past the header.
		/// </summary>
		public static int deserialize(byte[] src, ref contact_point _value, int offset){
			int n = 0;
			int num_members = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+n, ref num_members);
				n+= xde_vector3f.deserialize(src, ref _value.a_i, offset+n);
				n+= xde_vector3f.deserialize(src, ref _value.a_j, offset+n);
				n+= xde_vector3f.deserialize(src, ref _value.n_i, offset+n);
				n+= xde_vector3f.deserialize(src, ref _value.n_j, offset+n);
				n+= xde_float.deserialize(src, ref _value.gap, offset+n);
				n+= xde_float.deserialize(src, ref _value.n_force, offset+n);
				n+= xde_vector3f.deserialize(src, ref _value.t_1i, offset+n);
				n+= xde_vector3f.deserialize(src, ref _value.t_2i, offset+n);
				n+= xde_vector2f.deserialize(src, ref _value.t_force, offset+n);
				n+= xde_bool.deserialize(src, ref _value.impactsHappened, offset+n);
				n+= xde_double.deserialize(src, ref _value.energyLossInImpacts, offset+n);

			return n;
		}

		/// <summary>
		/// True only if every member serializer reports a fixed size. Adding a member of variable
		/// size must add its check here.
		/// </summary>
		public static bool fixedSize {
			get {
			// message type contact_point is a fixed size message trait as it does not contain any elements with a runtime size.
				if (!xde_vector3f.fixedSize )
					return false;
				if (!xde_vector3f.fixedSize )
					return false;
				if (!xde_vector3f.fixedSize )
					return false;
				if (!xde_vector3f.fixedSize )
					return false;
				if (!xde_float.fixedSize )
					return false;
				if (!xde_float.fixedSize )
					return false;
				if (!xde_vector3f.fixedSize )
					return false;
				if (!xde_vector3f.fixedSize )
					return false;
				if (!xde_vector2f.fixedSize )
					return false;
				if (!xde_bool.fixedSize )
					return false;
				if (!xde_double.fixedSize )
					return false;
				return true;
			}
		}


		/// <summary>
		/// Builds each member from its own serializer's default value.
		/// </summary>
		public static contact_point default_value( ){
			return new contact_point{
				a_i = xde_vector3f.default_value(), 
				a_j = xde_vector3f.default_value(), 
				n_i = xde_vector3f.default_value(), 
				n_j = xde_vector3f.default_value(), 
				gap = xde_float.default_value(), 
				n_force = xde_float.default_value(), 
				t_1i = xde_vector3f.default_value(), 
				t_2i = xde_vector3f.default_value(), 
				t_force = xde_vector2f.default_value(), 
				impactsHappened = xde_bool.default_value(), 
				energyLossInImpacts = xde_double.default_value()};
		}

		public static contact_point random_value(){
			return new contact_point{
				a_i = xde_vector3f.random_value(),
				a_j = xde_vector3f.random_value(),
				n_i = xde_vector3f.random_value(),
				n_j = xde_vector3f.random_value(),
				gap = xde_float.random_value(),
				n_force = xde_float.random_value(),
				t_1i = xde_vector3f.random_value(),
				t_2i = xde_vector3f.random_value(),
				t_force = xde_vector2f.random_value(),
				impactsHappened = xde_bool.random_value(),
				energyLossInImpacts = xde_double.random_value(),
			};
		}

		/// <summary>
		/// The 11 in the header must equal the number of members written below.
		/// </summary>
		public void Write(System.IO.Stream dest, contact_point value)
		{
			// writing a stream
			xsm_headers.WriteArrayHeader(11 , dest);
			// a fixed size member
				Registry.Write(dest, value.a_i);
			// a fixed size member
				Registry.Write(dest, value.a_j);
			// a fixed size member
				Registry.Write(dest, value.n_i);
			// a fixed size member
				Registry.Write(dest, value.n_j);
			// a fixed size member
				Registry.Write(dest, value.gap);
			// a fixed size member
				Registry.Write(dest, value.n_force);
			// a fixed size member
				Registry.Write(dest, value.t_1i);
			// a fixed size member
				Registry.Write(dest, value.t_2i);
			// a fixed size member
				Registry.Write(dest, value.t_force);
			// a fixed size member
				Registry.Write(dest, value.impactsHappened);
			// a fixed size member
				Registry.Write(dest, value.energyLossInImpacts);
		} 

		public void Read(System.IO.Stream src, ref contact_point value)
		{
			xsm_headers.ReadArrayHeader(src);
			// a fixed size member
				Registry.Read(src, ref value.a_i);
			// a fixed size member
				Registry.Read(src, ref value.a_j);
			// a fixed size member
				Registry.Read(src, ref value.n_i);
			// a fixed size member
				Registry.Read(src, ref value.n_j);
			// a fixed size member
				Registry.Read(src, ref value.gap);
			// a fixed size member
				Registry.Read(src, ref value.n_force);
			// a fixed size member
				Registry.Read(src, ref value.t_1i);
			// a fixed size member
				Registry.Read(src, ref value.t_2i);
			// a fixed size member
				Registry.Read(src, ref value.t_force);
			// a fixed size member
				Registry.Read(src, ref value.impactsHappened);
			// a fixed size member
				Registry.Read(src, ref value.energyLossInImpacts);
		}

		public contact_point DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// One pair of contacting bodies with the points where they touch. The list of points makes the
	/// encoded size vary at runtime.
	/// </summary>
	public class contact_bodypair
	{
		// a lognum referencing the first body, usally the child body
		public long body_i;
		// a lognum referencing the 2nd body involved in the contact
		public  long body_j;
		public  bool impactsHappened; // bool, if any impacts happened on this contact
		public  double energyLossInImpacts; // double, the total energy loss caused by impacts on this contact (Nms)
		// a sequence of points in which body_i and body_j are interacting
		public  XSMList<contact_point> points;
		public override bool Equals(System.Object d)
		{
			return d is contact_bodypair
			&& (body_i.Equals(((contact_bodypair)d).body_i))
			 && (body_j.Equals(((contact_bodypair)d).body_j))
			 && (impactsHappened.Equals(((contact_bodypair)d).impactsHappened))
			 && (energyLossInImpacts.Equals(((contact_bodypair)d).energyLossInImpacts))
			 && (points.SequenceEqual(((contact_bodypair)d).points));
		}

		public override int GetHashCode()
		{
			return 0
				^ body_i.GetHashCode()
				^ body_j.GetHashCode()
				^ impactsHappened.GetHashCode()
				^ energyLossInImpacts.GetHashCode()
				^ points.GetHashCode();

		}	
		/// <summary>
		/// The scalar fields are compared by value. The points list is compared by reference only,
		/// not by its contents.
		/// </summary>
		public static  bool operator == (contact_bodypair l, contact_bodypair r)
		{
			if((object)l == null){
				return (object)r == null;
			} else if((object)r == null) 
			{
				return false;
			}
			return true
				&& l.body_i == r.body_i
				&& l.body_j == r.body_j
				&& l.impactsHappened == r.impactsHappened
				&& l.energyLossInImpacts == r.energyLossInImpacts
				&& (object)l.points == (object)r.points;
		}
		public static  bool operator != (contact_bodypair l, contact_bodypair r)
		{
			return !(l == r);
		}
	}



	public class xde_contact_bodypair: almedor.serialization.msgpack.ISerializer<contact_bodypair>
	{
		/// <summary>
		/// Four fixed-size members plus the points list. A null list contributes nothing past the
		/// outer header.
		/// </summary>
		public static int size(ref contact_bodypair _value){
			int s = 0;
			s += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // count memebers
			s += xde_ref.size(ref _value.body_i); // nested fixed size types
			s += xde_ref.size(ref _value.body_j); // nested fixed size types
			s += xde_bool.size(ref _value.impactsHappened); // nested fixed size types
			s += xde_double.size(ref _value.energyLossInImpacts); // nested fixed size types
			if (_value.points != null){
				s += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.points.Count);
				if (_value.points.Count > 0){ // optimize fixed sized messages by removing the loop needed to determine the size of the elements
					// Contact points are fixed size, so this branch normally applies. For example,
					// 3 points take three times the size of the first point.
					if (xde_contact_point.fixedSize){
						var v = _value.points[0];
						s += _value.points.Count * xde_contact_point.size(ref v);
					} else {
						// message type contact_point is not fixed size, likely to contain strings
						for(int i = 0;i < _value.points.Count; i++){
							var v = _value.points[i];
							s += xde_contact_point.size(ref v);
						}
					}
				}
			}			
			return s;
		}

		
		/// <summary>
		/// The dest buffer must hold size(ref value) bytes from offset on. The points list must be
		/// non-null.
		/// </summary>
		public static int serialize(byte[] dest, contact_bodypair value, int offset)
		{	// serialve a value into a destination byte buffer
			int n = 0;
			// The five members are four scalars followed by the points list. This count must match
			// size and deserialize.
			n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 5, offset+n); // num members
				n+= xde_ref.serialize(dest, value.body_i, offset+n); // serialize access member
				n+= xde_ref.serialize(dest, value.body_j, offset+n); // serialize access member
				n+= xde_bool.serialize(dest, value.impactsHappened, offset+n); // serialize access member
				n+= xde_double.serialize(dest, value.energyLossInImpacts, offset+n); // serialize access member
				n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.points.Count, offset+n); // num members in vector			
				for(int i_points = 0; i_points < value.points.Count; i_points++){
					n+=  xde_contact_point.serialize(dest, value.points[i_points], offset+n);
				}
			return n;
		}

		/// <summary>
		/// Decodes the scalars in order, then the points into the existing list where possible.
		/// Returns the bytes consumed.
		/// </summary>
		public static int deserialize(byte[] src, ref contact_bodypair _value, int offset){
			int n = 0;
			int num_members = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+n, ref num_members);
				n+= xde_ref.deserialize(src, ref _value.body_i, offset+n);
				n+= xde_ref.deserialize(src, ref _value.body_j, offset+n);
				n+= xde_bool.deserialize(src, ref _value.impactsHappened, offset+n);
				n+= xde_double.deserialize(src, ref _value.energyLossInImpacts, offset+n);
			int num_contact_point = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+ n, ref num_contact_point);
			// Each point takes at least one byte, so a count above the remaining bytes, or a
			// negative count, is rejected before allocating.
			if(num_contact_point < 0 || num_contact_point > src.Length - (offset + n))
				throw new IndexOutOfRangeException("element count exceeds the remaining buffer");
			if(_value.points == null)
			{
				_value.points= new XSMList<contact_point>(num_contact_point);
				for(int new_id = 0; new_id < num_contact_point; new_id++){
					_value.points[new_id] = xde_contact_point.default_value();
				}
			}
			else if(_value.points.Capacity < num_contact_point)
			{
				int last_capacity = _value.points.Capacity;
				_value.points.Capacity = num_contact_point;
				for(int new_id = last_capacity; new_id < num_contact_point; new_id++){
					_value.points[new_id] = xde_contact_point.default_value();
				}
			}
			_value.points.Count = num_contact_point;
			for(int i_points = 0; i_points < num_contact_point; i_points++){
				// Points are decoded through Data by reference, so existing point objects are
				// refilled in place.
				n+=  xde_contact_point.deserialize(src, ref _value.points.Data[i_points], offset+n);
			}

			return n;
		}

		public static bool fixedSize {
			get {
			// message type contact_bodypair is not fixed size as it contains members of runtime size
				return false;
			}
		}


		public static contact_bodypair default_value( ){
			return new contact_bodypair{
				body_i = xde_ref.default_value(), 
				body_j = xde_ref.default_value(), 
				impactsHappened = xde_bool.default_value(), 
				energyLossInImpacts = xde_double.default_value(), 
				points = new XSMList<contact_point>()};
		}

		/// <summary>
		/// The random value always holds 3 random points.
		/// </summary>
		public static contact_bodypair random_value(){
			contact_bodypair randomValue = new contact_bodypair();
			randomValue.body_i = xde_ref.random_value();
			randomValue.body_j = xde_ref.random_value();
			randomValue.impactsHappened = xde_bool.random_value();
			randomValue.energyLossInImpacts = xde_double.random_value();
			int len_points = 3;
			randomValue.points = new XSMList<contact_point>(len_points);
			for(int n=0;n < len_points;n++)
				randomValue.points.Add(xde_contact_point.random_value());
			return randomValue;
		}

		/// <summary>
		/// The header count of 5 and the member order must match Read and serialize.
		/// </summary>
		public void Write(System.IO.Stream dest, contact_bodypair value)
		{
			// writing a stream
			xsm_headers.WriteArrayHeader(5 , dest);
			// a fixed size member
				Registry.Write(dest, value.body_i);
			// a fixed size member
				Registry.Write(dest, value.body_j);
			// a fixed size member
				Registry.Write(dest, value.impactsHappened);
			// a fixed size member
				Registry.Write(dest, value.energyLossInImpacts);
			// a variant member
				Registry.Write(dest, value.points);
		} 

		public void Read(System.IO.Stream src, ref contact_bodypair value)
		{
			xsm_headers.ReadArrayHeader(src);
			// a fixed size member
				Registry.Read(src, ref value.body_i);
			// a fixed size member
				Registry.Read(src, ref value.body_j);
			// a fixed size member
				Registry.Read(src, ref value.impactsHappened);
			// a fixed size member
				Registry.Read(src, ref value.energyLossInImpacts);
			// a variant member
				Registry.Read(src, ref value.points);
		}

		public contact_bodypair DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// All body pairs in contact between two layers. The nested lists make the encoded size vary at
	/// runtime.
	/// </summary>
	public class contact_layerpair
	{
		// a lognum referencing the first onvolved layer
		public  long layer_A;
		// a lognum referencing the 2nd onvolved layer
		public  long layer_B;
		// an array of all body-body contact pairs involved in the layer-layer intersections
		public  XSMList<contact_bodypair> body_pairs;
		public override bool Equals(System.Object d)
		{
			return d is contact_layerpair
			&& (layer_A.Equals(((contact_layerpair)d).layer_A))
			 && (layer_B.Equals(((contact_layerpair)d).layer_B))
			 && (body_pairs.SequenceEqual(((contact_layerpair)d).body_pairs));
		}

		public override int GetHashCode()
		{
			return 0
				^ layer_A.GetHashCode()
				^ layer_B.GetHashCode()
				^ body_pairs.GetHashCode();

		}	
		/// <summary>
		/// Layer ids are compared by value. The body_pairs list is compared by reference only.
		/// </summary>
		public static  bool operator == (contact_layerpair l, contact_layerpair r)
		{
			if((object)l == null){
				return (object)r == null;
			} else if((object)r == null) 
			{
				return false;
			}
			return true
				&& l.layer_A == r.layer_A
				&& l.layer_B == r.layer_B
				&& (object)l.body_pairs == (object)r.body_pairs;
		}
		public static  bool operator != (contact_layerpair l, contact_layerpair r)
		{
			return !(l == r);
		}
	}



	public class xde_contact_layerpair: almedor.serialization.msgpack.ISerializer<contact_layerpair>
	{
		public static int size(ref contact_layerpair _value){
			int s = 0;
			s += almedor.serialization.msgpack.xsm_headers.headerSize3(3); // count memebers
			s += xde_ref.size(ref _value.layer_A); // nested fixed size types
			s += xde_ref.size(ref _value.layer_B); // nested fixed size types
			if (_value.body_pairs != null){
				s += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.body_pairs.Count);
				if (_value.body_pairs.Count > 0){ // optimize fixed sized messages by removing the loop needed to determine the size of the elements
					// Body pairs are never fixed size, so sizing walks every pair and each pair's
					// points.
					if (xde_contact_bodypair.fixedSize){
						var v = _value.body_pairs[0];
						s += _value.body_pairs.Count * xde_contact_bodypair.size(ref v);
					} else {
						// message type contact_bodypair is not fixed size, likely to contain strings
						for(int i = 0;i < _value.body_pairs.Count; i++){
							var v = _value.body_pairs[i];
							s += xde_contact_bodypair.size(ref v);
						}
					}
				}
			}			
			return s;
		}

		
		/// <summary>
		/// The dest buffer must hold size(ref value) bytes from offset on. The body_pairs list must
		/// be non-null.
		/// </summary>
		public static int serialize(byte[] dest, contact_layerpair value, int offset)
		{	// serialve a value into a destination byte buffer
			int n = 0;
			n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset+n); // num members
				n+= xde_ref.serialize(dest, value.layer_A, offset+n); // serialize access member
				n+= xde_ref.serialize(dest, value.layer_B, offset+n); // serialize access member
				n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.body_pairs.Count, offset+n); // num members in vector			
				for(int i_body_pairs = 0; i_body_pairs < value.body_pairs.Count; i_body_pairs++){
					n+=  xde_contact_bodypair.serialize(dest, value.body_pairs[i_body_pairs], offset+n);
				}
			return n;
		}

		/// <summary>
		/// The two layer refs are read first, then the pairs are decoded into the existing list
		/// where possible.
		/// </summary>
		public static int deserialize(byte[] src, ref contact_layerpair _value, int offset){
			int n = 0;
			int num_members = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+n, ref num_members);
				n+= xde_ref.deserialize(src, ref _value.layer_A, offset+n);
				n+= xde_ref.deserialize(src, ref _value.layer_B, offset+n);
			int num_contact_bodypair = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+ n, ref num_contact_bodypair);
			// A pair count larger than the remaining bytes, or a negative one, is rejected before
			// allocating.
			if(num_contact_bodypair < 0 || num_contact_bodypair > src.Length - (offset + n))
				throw new IndexOutOfRangeException("element count exceeds the remaining buffer");
			if(_value.body_pairs == null)
			{
				_value.body_pairs= new XSMList<contact_bodypair>(num_contact_bodypair);
				for(int new_id = 0; new_id < num_contact_bodypair; new_id++){
					_value.body_pairs[new_id] = xde_contact_bodypair.default_value();
				}
			}
			else if(_value.body_pairs.Capacity < num_contact_bodypair)
			{
				int last_capacity = _value.body_pairs.Capacity;
				_value.body_pairs.Capacity = num_contact_bodypair;
				for(int new_id = last_capacity; new_id < num_contact_bodypair; new_id++){
					_value.body_pairs[new_id] = xde_contact_bodypair.default_value();
				}
			}
			_value.body_pairs.Count = num_contact_bodypair;
			for(int i_body_pairs = 0; i_body_pairs < num_contact_bodypair; i_body_pairs++){
				// Decoding each pair by reference lets its points list keep its capacity between
				// calls.
				n+=  xde_contact_bodypair.deserialize(src, ref _value.body_pairs.Data[i_body_pairs], offset+n);
			}

			return n;
		}

		public static bool fixedSize {
			get {
			// message type contact_layerpair is not fixed size as it contains members of runtime size
				return false;
			}
		}


		public static contact_layerpair default_value( ){
			return new contact_layerpair{
				layer_A = xde_ref.default_value(), 
				layer_B = xde_ref.default_value(), 
				body_pairs = new XSMList<contact_bodypair>()};
		}

		/// <summary>
		/// The random value always holds 3 pairs, each with 3 points, so 9 points in total.
		/// </summary>
		public static contact_layerpair random_value(){
			contact_layerpair randomValue = new contact_layerpair();
			randomValue.layer_A = xde_ref.random_value();
			randomValue.layer_B = xde_ref.random_value();
			int len_body_pairs = 3;
			randomValue.body_pairs = new XSMList<contact_bodypair>(len_body_pairs);
			for(int n=0;n < len_body_pairs;n++)
				randomValue.body_pairs.Add(xde_contact_bodypair.random_value());
			return randomValue;
		}

		/// <summary>
		/// The header count of 3 and the member order must match Read and serialize.
		/// </summary>
		public void Write(System.IO.Stream dest, contact_layerpair value)
		{
			// writing a stream
			xsm_headers.WriteArrayHeader(3 , dest);
			// a fixed size member
				Registry.Write(dest, value.layer_A);
			// a fixed size member
				Registry.Write(dest, value.layer_B);
			// a variant member
				Registry.Write(dest, value.body_pairs);
		} 

		public void Read(System.IO.Stream src, ref contact_layerpair value)
		{
			xsm_headers.ReadArrayHeader(src);
			// a fixed size member
				Registry.Read(src, ref value.layer_A);
			// a fixed size member
				Registry.Read(src, ref value.layer_B);
			// a variant member
				Registry.Read(src, ref value.body_pairs);
		}

		public contact_layerpair DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// Top-level message for one timestep's contact events. Its nesting runs from layer pairs to
	/// body pairs to points.
	/// </summary>
	public class contact_events
	{
		// a list of all the layer_pairs involved in any realized contact event this timestep
		public  XSMList<contact_layerpair> layer_pairs;
		public override bool Equals(System.Object d)
		{
			return d is contact_events
			&& (layer_pairs.SequenceEqual(((contact_events)d).layer_pairs));
		}

		public override int GetHashCode()
		{
			return 0
				^ layer_pairs.GetHashCode();

		}	
		/// <summary>
		/// Two nulls are equal and a single null is unequal. Otherwise only the list references are
		/// compared.
		/// </summary>
		public static  bool operator == (contact_events l, contact_events r)
		{
			if((object)l == null){
				return (object)r == null;
			} else if((object)r == null) 
			{
				return false;
			}
			return (object)l.layer_pairs == (object)r.layer_pairs;
		}
		public static  bool operator != (contact_events l, contact_events r)
		{
			return !(l == r);
		}
	}



	public class xde_contact_events: almedor.serialization.msgpack.ISerializer<contact_events>
	{
		/// <summary>
		/// Walks every layer pair, since layer pairs are never fixed size. The cost grows with the
		/// total number of nested pairs and points.
		/// </summary>
		public static int size(ref contact_events _value){
			int s = 0;
			s += almedor.serialization.msgpack.xsm_headers.headerSize3(1); // count memebers
			if (_value.layer_pairs != null){
				s += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.layer_pairs.Count);
				if (_value.layer_pairs.Count > 0){ // optimize fixed sized messages by removing the loop needed to determine the size of the elements
					if (xde_contact_layerpair.fixedSize){
						var v = _value.layer_pairs[0];
						s += _value.layer_pairs.Count * xde_contact_layerpair.size(ref v);
					} else {
						// message type contact_layerpair is not fixed size, likely to contain strings
						for(int i = 0;i < _value.layer_pairs.Count; i++){
							var v = _value.layer_pairs[i];
							s += xde_contact_layerpair.size(ref v);
						}
					}
				}
			}			
			return s;
		}

		
		/// <summary>
		/// The dest buffer must hold size(ref value) bytes from offset on. The layer_pairs list
		/// must be non-null.
		/// </summary>
		public static int serialize(byte[] dest, contact_events value, int offset)
		{	// serialve a value into a destination byte buffer
			int n = 0;
			n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset+n); // num members
		// serialize object with 1 arguments
				n+=  almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.layer_pairs.Count, offset+n); // num members in vector			
				for(int i_layer_pairs = 0; i_layer_pairs < value.layer_pairs.Count; i_layer_pairs++){
					n+=  xde_contact_layerpair.serialize(dest, value.layer_pairs[i_layer_pairs], offset+n);
				}
			return n;
		}

		/// <summary>
		/// Decodes into the existing object tree. When the same contact_events is decoded every
		/// step, the lists grow once and are then reused.
		/// </summary>
		public static int deserialize(byte[] src, ref contact_events _value, int offset){
			int n = 0;
			int num_members = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+n, ref num_members);
			int num_contact_layerpair = 0;
			n+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+ n, ref num_contact_layerpair);
			// A count above the remaining bytes, or a negative one, is rejected before allocating.
			if(num_contact_layerpair < 0 || num_contact_layerpair > src.Length - (offset + n))
				throw new IndexOutOfRangeException("element count exceeds the remaining buffer");
			if(_value.layer_pairs == null)
			{
				_value.layer_pairs= new XSMList<contact_layerpair>(num_contact_layerpair);
				for(int new_id = 0; new_id < num_contact_layerpair; new_id++){
					_value.layer_pairs[new_id] = xde_contact_layerpair.default_value();
				}
			}
			else if(_value.layer_pairs.Capacity < num_contact_layerpair)
			{
				int last_capacity = _value.layer_pairs.Capacity;
				_value.layer_pairs.Capacity = num_contact_layerpair;
				for(int new_id = last_capacity; new_id < num_contact_layerpair; new_id++){
					_value.layer_pairs[new_id] = xde_contact_layerpair.default_value();
				}
			}
			_value.layer_pairs.Count = num_contact_layerpair;
			for(int i_layer_pairs = 0; i_layer_pairs < num_contact_layerpair; i_layer_pairs++){
				n+=  xde_contact_layerpair.deserialize(src, ref _value.layer_pairs.Data[i_layer_pairs], offset+n);
			}

			return n;
		}

		public static bool fixedSize {
			get {
			// message type contact_events is not fixed size as it contains members of runtime size
				return false;
			}
		}


		public static contact_events default_value( ){
			return new contact_events{
				layer_pairs = new XSMList<contact_layerpair>()};
		}

		/// <summary>
		/// The random value always holds 3 layer pairs, giving 27 points in total across the
		/// nesting.
		/// </summary>
		public static contact_events random_value(){
			contact_events randomValue = new contact_events();
			int len_layer_pairs = 3;
			randomValue.layer_pairs = new XSMList<contact_layerpair>(len_layer_pairs);
			for(int n=0;n < len_layer_pairs;n++)
				randomValue.layer_pairs.Add(xde_contact_layerpair.random_value());
			return randomValue;
		}

		/// <summary>
		/// The header count of 1 and the member order must match Read and serialize.
		/// </summary>
		public void Write(System.IO.Stream dest, contact_events value)
		{
			// writing a stream
			xsm_headers.WriteArrayHeader(1 , dest);
			// a variant member
				Registry.Write(dest, value.layer_pairs);
		} 

		public void Read(System.IO.Stream src, ref contact_events value)
		{
			xsm_headers.ReadArrayHeader(src);
			// a variant member
				Registry.Read(src, ref value.layer_pairs);
		}

		public contact_events DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// A gap between two points. Equality uses the gap and both points.
	/// </summary>
	public class distance
	{
		public  float gap;
		public  UnityEngine.Vector3 point_1;
		public  UnityEngine.Vector3 point_2;
		/// <summary>
		/// Uses each member's Equals, which treats a NaN gap as equal to a NaN gap.
		/// </summary>
		public override bool Equals(System.Object d)
		{
			return d is distance
			&& (gap.Equals(((distance)d).gap))
			 && (point_1.Equals(((distance)d).point_1))
			 && (point_2.Equals(((distance)d).point_2));
		}

		public override int GetHashCode()
		{
			return 0
				^ gap.GetHashCode()
				^ point_1.GetHashCode()
				^ point_2.GetHashCode();

		}	
		/// <summary>
		/// Compares members with ==, so a NaN gap makes two otherwise identical values unequal.
		/// </summary>
		public static  bool operator == (distance l, distance r)
		{
			if((object)l == null){
				return (object)r == null;
			} else if((object)r == null) 
			{
				return false;
			}
			return true
				&& l.gap == r.gap
				&& l.point_1 == r.point_1
				&& l.point_2 == r.point_2;
		}
		public static  bool operator != (distance l, distance r)
		{
			return !(l == r);
		}
	}

}
