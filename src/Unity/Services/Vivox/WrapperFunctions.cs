/*
 * Wraps raw native addresses in small typed holders, so interop calls can pass them around without
 * mixing up which kind of native object each one refers to. Every class here has the same shape:
 * one HandleRef field set by one of two constructors, and two static helpers that hand that
 * HandleRef back. A caller builds a wrapper from an IntPtr, then passes the wrapper to getCPtr or
 * swigRelease to get a HandleRef for a later native call. A null wrapper turns into a zero address
 * on the way out, and no class here reads, copies or frees the memory behind the address.
 */
using System;
using System.Runtime.InteropServices;

namespace Unity.Services.Vivox
{

/// <summary>
/// Opaque holder for one native address; the type exists only so that signatures taking this kind
/// of value reject the other wrappers at compile time.
/// </summary>
internal class SWIGTYPE_p_p_vx_state_buddy_contact {
  /// <summary>
  /// HandleRef pairs the address with this wrapper, which keeps the wrapper reachable until a
  /// platform invoke call using the handle returns.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// Stores the address exactly as given, with no check; a wrapper built from IntPtr.Zero yields
  /// the same handle address as passing null to getCPtr.
  /// </summary>
  internal SWIGTYPE_p_p_vx_state_buddy_contact(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Gives derived types an empty holder with no wrapper object and a zero address.
  /// </summary>
  protected SWIGTYPE_p_p_vx_state_buddy_contact() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Mapping null to a zero-address handle lets callers pass a null wrapper where the native side
  /// accepts a null argument, with no branch at the call site.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_state_buddy_contact obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the same handle as getCPtr and leaves swigCPtr unchanged, so the wrapper can still be
  /// used after this call.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_state_buddy_contact obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Same layout as the wrapper above; the returned handle is only as valid as the native object at
/// the address it was built with.
/// </summary>
internal class SWIGTYPE_p_p_vx_state_buddy_group {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_state_buddy_group(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_state_buddy_group() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_state_buddy_group obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_state_buddy_group obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Distinct type for connector addresses; its getCPtr on null gives IntPtr.Zero, not an exception.
/// </summary>
internal class SWIGTYPE_p_p_vx_state_connector {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_state_connector(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_state_connector() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_state_connector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_state_connector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Holder for participant addresses; two wrappers built from the same IntPtr are separate objects,
/// but their handles carry equal addresses.
/// </summary>
internal class SWIGTYPE_p_p_vx_state_participant {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_state_participant(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_state_participant() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_state_participant obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_state_participant obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Session address holder; nothing here tracks whether the native session behind the address still
/// exists.
/// </summary>
internal class SWIGTYPE_p_p_vx_state_session {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_state_session(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_state_session() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_state_session obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_state_session obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Session group holder; the protected constructor leaves a zero address, which native calls
/// receive as null.
/// </summary>
internal class SWIGTYPE_p_p_vx_state_sessiongroup {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_state_sessiongroup(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_state_sessiongroup() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_state_sessiongroup obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_state_sessiongroup obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Utterance address holder with the same null-to-zero rule in both static helpers.
/// </summary>
internal class SWIGTYPE_p_p_vx_tts_utterance {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_tts_utterance(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_tts_utterance() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_tts_utterance obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_tts_utterance obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// User channel holder; swigRelease does not detach or invalidate the wrapper, so the wrapper can
/// be passed again afterwards.
/// </summary>
internal class SWIGTYPE_p_p_vx_user_channel {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_user_channel(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_user_channel() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_user_channel obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_user_channel obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Voice font holder; any IntPtr, including zero, is accepted by the internal constructor.
/// </summary>
internal class SWIGTYPE_p_p_vx_voice_font {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_voice_font(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_voice_font() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_voice_font obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_voice_font obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Holder for this address type; it follows the same rules as the wrappers above.
/// </summary>
internal class SWIGTYPE_p_p_vx_vxd {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_vx_vxd(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_vx_vxd() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_vx_vxd obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_vx_vxd obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Typed holder so a short-valued address is not passed where another wrapper type is expected; no
/// value is read through it here.
/// </summary>
internal class SWIGTYPE_p_short {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_short(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_short() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_short obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_short obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Holder for a size_t address; the pointed-to value is neither read nor written by this class.
/// </summary>
internal class SWIGTYPE_p_size_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_size_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_size_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_size_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_size_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Holder for a time_t address; the class carries only the address, not the time value.
/// </summary>
internal class SWIGTYPE_p_time_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_time_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_time_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_time_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_time_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Untyped address holder; any native address can go through it, so the type gives no check on what
/// it points to.
/// </summary>
internal class SWIGTYPE_p_void {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_void(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_void() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_void obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_void obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Holder for a participant diagnostic state address; its getCPtr and swigRelease both return a
/// zero-address handle for null.
/// </summary>
internal class SWIGTYPE_p_vx_participant_diagnostic_state_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_vx_participant_diagnostic_state_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_vx_participant_diagnostic_state_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_vx_participant_diagnostic_state_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_vx_participant_diagnostic_state_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}


/// <summary>
/// Holder for an utterance implementation address; like every class here, it owns no memory and has
/// no finalizer or Dispose.
/// </summary>
internal class SWIGTYPE_p_vx_tts_utterance_impl {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_vx_tts_utterance_impl(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_vx_tts_utterance_impl() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_vx_tts_utterance_impl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_vx_tts_utterance_impl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
