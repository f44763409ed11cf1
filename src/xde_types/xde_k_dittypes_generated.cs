/*
 * Serializes generic XSMList values and registers this SDK's serializers with the shared almedor
 * msgpack Registry. XSMListSerializer<K> writes an array header holding the element count, then
 * each element through the serializer the registry holds for K. It reads the same shape back into
 * an existing list. TypeRegistry.RegisterTypes fills that registry: it maps the open XSMList<>
 * type to the open XSMListSerializer<> type, then registers one new instance of each listed
 * serializer class. The two classes share the registry as state, since a list serializer resolves
 * its element serializer from it when it is constructed.
 */
#pragma warning disable 108

using System;
using System.IO;
using System.Collections.Generic;
using ArrayList = System.Collections.Generic.List<object>;
using xde.unity.math;
using almedor.serialization.msgpack;

using almedor;

namespace xde_types
{
	/// <summary>
	/// Generic list serializer: an array header holding the element count, then each element
	/// written by the serializer registered for K.
	/// </summary>
	public class XSMListSerializer<K> : ISerializer<XSMList<K>> {
  /// <summary>
  /// For an empty list only the header is written, so the list encodes as an array header with
  /// count 0 and reads back as an empty list.
  /// </summary>
  public void Write(Stream dest, XSMList<K> value) {
    // The count is the only framing: no per-element lengths are written, so Read depends on
    // item_serializer consuming exactly one element's bytes each time.
    xsm_headers.WriteArrayHeader(value.Count,dest);
    // Elements go out in enumeration order and Read adds them back in read order. A list a, b, c
    // writes header 3 then a, b, c, and comes back as a, b, c.
    foreach (var valueitem in value)
      item_serializer.Write(dest,valueitem);
  }
  /// <summary>
  /// Fills the list object passed in; the ref parameter itself is never reassigned, so any other
  /// reference to the same list sees the new contents.
  /// </summary>
  public void Read(Stream src, ref XSMList<K> value) {
    // The target list is cleared first, so Read replaces any existing contents instead of
    // appending to them.
    value.Clear();
    // The header count sets how many elements are read; a count of 0 leaves the list empty after
    // the Clear above.
    var xsmlen = xsm_headers.ReadArrayHeader(src);
    for (int i=0; i<xsmlen; ++i)
    {
      // Each element starts from the item serializer's default, because Read fills an existing
      // value by reference.
      var valueitem = item_serializer.DefaultValue();
      // If this Read throws, the exception leaves Read with the list already cleared and holding
      // only the elements read before the failure.
      item_serializer.Read(src, ref valueitem);
      // The element is added only after its read succeeds, so a failed element never enters the
      // list.
      value.Add(valueitem);
    }
  }
  /// <summary>
  /// Returns a new empty list on each call, so callers that fill the default do not share one
  /// instance.
  /// </summary>
  public XSMList<K> DefaultValue() { return new XSMList<K>(); }
  /// <summary>
  /// The item serializer is fetched from the registry when the list serializer is created, so K
  /// must already be registered by then; otherwise the lookup happens too early.
  /// </summary>
  ISerializer<K> item_serializer = almedor.serialization.msgpack.Registry.getSerializer<K>();
}
	/// <summary>
	/// Holds no state; its only member is the static RegisterTypes method.
	/// </summary>
	public class TypeRegistry {
  /// <summary>
  /// Registers the list container and every serializer of this SDK with the shared registry; run it
  /// once before any of these types is read or written.
  /// </summary>
  public static void RegisterTypes() {
	// The container goes first, so the list serializer is known before any type that holds an
	// XSMList is registered.
	almedor.serialization.msgpack.Registry.RegisterContainer(typeof(XSMList<>), typeof(XSMListSerializer<>));
	// Each serializer object is created with new right before its Register call, in this order. A
	// serializer whose field initializer looks up another serializer, as XSMListSerializer does,
	// sees only the registrations made above it.
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_leap_bones());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_leap_hands());
	// This serializer and the two above are the int-backed enum ones, whose stream form calls the
	// registry's WriteEnum and ReadEnum.
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_openvr_role());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_kinect_joints());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_record_mode());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_request_type());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_lvc_command());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_request_status());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_response_type());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_simulation_state());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_k4a_joints());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_art_device());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_openvr_device());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_component_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_bool());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_int());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_float());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_ref());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_string());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_int_Displacementd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_int_int());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_double_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_int_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_string_displacementd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_string_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_string_vector_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_int_string());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_ref_int());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_Wrenchd_Displacementd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_Displacementd_Twistd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_pair_ref_double());
	// The vector-of-pair serializers come after all the pair serializers they are named for, which
	// matters only if their construction resolves a pair serializer from the registry.
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_Displacementd_Twistd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_string_displacementd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_string_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_string_vector_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_int_int());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_int_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_int_string());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_ref_int());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_int_Displacementd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_Wrenchd_Displacementd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_ref_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_pair_double_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector2i());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector3i());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_fixed_vector2i());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_fixed_vector3i());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_frame_stats());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_integration_result());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_mesh_batch());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_mesh_info());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_position_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_art_body_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_art_model_body_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_art_flystick_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_art_finger_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_art_hand_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_art_frame());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_optitrack_body_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_optitrack_frame());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_kinect_joint_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_kinect_body_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_kinect_frame());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_leap_bone_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_leap_finger_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_leap_hand_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_leap_frame());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_telvinix_sensor());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_telvinix_frame());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_openvr_sensor());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_openvr_frame());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_moticon_sole());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_moticon_frame());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_position_sensor_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_position_sensor_data());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_sample_type());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_vector3d());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_vector3f());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_vector_vector3f());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_matrix_double());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_displacementd());
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_displacementf());
	// After this last call returns, every serializer listed in this method can be resolved from
	// the registry.
	almedor.serialization.msgpack.Registry.Register(new xde_types.xde_vector_twistd());
  }
	}
}
