/*
 * Wraps a native network interface pointer and forwards each call to a native function through
 * RAIL_API_PINVOKE. Each method follows the same pattern. For every RailID, state or list argument
 * that is not null, it allocates a matching native object and, for inputs, copies the managed
 * value into it. It then makes the native call with the stored pointer. In a finally block it
 * copies output objects back into the caller's instance and deletes every native allocation. Null
 * arguments reach the native side as IntPtr.Zero.
 */
using System;
using System.Collections.Generic;

namespace rail
{
public class IRailNetworkImpl : RailObject, IRailNetwork {
  /// <summary>
  /// Keeps the raw native pointer that every method passes as its first argument; nothing here
  /// checks it or takes ownership of it.
  /// </summary>
  internal IRailNetworkImpl(IntPtr cPtr) {
    swigCPtr_ = cPtr;
  }

  /// <summary>
  /// The finalizer body is empty, so collecting this wrapper releases nothing on the native side.
  /// </summary>
  ~IRailNetworkImpl() {
  }

  /// <summary>
  /// Both peers are inputs: each is copied into a temporary native RailID and nothing is copied
  /// back. Doing the deletes in finally frees both temporaries even if the native call throws.
  /// </summary>
  public virtual RailResult AcceptSessionRequest(RailID local_peer, RailID remote_peer) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(remote_peer != null) { RailConverter.Csharp2Cpp(remote_peer, ptr_remote_peer); }
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_AcceptSessionRequest(swigCPtr_, ptr_local_peer, ptr_remote_peer);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
    }
  }

  /// <summary>
  /// Both peers are copied in. The buffer, length and message type go to the native call unchanged.
  /// The numeric result is cast straight to RailResult without any range check.
  /// </summary>
  public virtual RailResult SendData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len, uint message_type) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(remote_peer != null) { RailConverter.Csharp2Cpp(remote_peer, ptr_remote_peer); }
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_SendData__SWIG_0(swigCPtr_, ptr_local_peer, ptr_remote_peer, data_buf, data_len, message_type);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
    }
  }

  /// <summary>
  /// Same flow as the five-argument overload, but it calls the SWIG_1 native entry point, which
  /// takes no message type.
  /// </summary>
  public virtual RailResult SendData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(remote_peer != null) { RailConverter.Csharp2Cpp(remote_peer, ptr_remote_peer); }
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_SendData__SWIG_1(swigCPtr_, ptr_local_peer, ptr_remote_peer, data_buf, data_len);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
    }
  }

  /// <summary>
  /// Same marshalling as SendData with a message type, routed to the reliable-send native entry
  /// point.
  /// </summary>
  public virtual RailResult SendReliableData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len, uint message_type) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(remote_peer != null) { RailConverter.Csharp2Cpp(remote_peer, ptr_remote_peer); }
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_SendReliableData__SWIG_0(swigCPtr_, ptr_local_peer, ptr_remote_peer, data_buf, data_len, message_type);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
    }
  }

  /// <summary>
  /// Reliable send without a message type; it uses the SWIG_1 native variant and has the same peer
  /// copy-in and cleanup.
  /// </summary>
  public virtual RailResult SendReliableData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(remote_peer != null) { RailConverter.Csharp2Cpp(remote_peer, ptr_remote_peer); }
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_SendReliableData__SWIG_1(swigCPtr_, ptr_local_peer, ptr_remote_peer, data_buf, data_len);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
    }
  }

  /// <summary>
  /// Here local_peer acts as an output. A fresh native RailID is allocated but the caller's value
  /// is never copied into it. After the call, whatever the native side wrote is copied back into
  /// local_peer. data_len and message_type are plain out parameters filled directly by the
  /// marshaller.
  /// </summary>
  public virtual bool IsDataReady(RailID local_peer, out uint data_len, out uint message_type) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    try
    {
      bool ret = RAIL_API_PINVOKE.IRailNetwork_IsDataReady__SWIG_0(swigCPtr_, ptr_local_peer, out data_len, out message_type);
      return ret;
    }
    finally
    { 
      // The copy-back has to come before the delete, because it reads the native object that
      // delete_RailID frees.
      if(local_peer != null) { RailConverter.Cpp2Csharp(ptr_local_peer, local_peer); }
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
    }
  }

  /// <summary>
  /// Two-output variant of IsDataReady. local_peer is filled from native memory in the same way,
  /// and only data_len is returned.
  /// </summary>
  public virtual bool IsDataReady(RailID local_peer, out uint data_len) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    try
    {
      bool ret = RAIL_API_PINVOKE.IRailNetwork_IsDataReady__SWIG_1(swigCPtr_, ptr_local_peer, out data_len);
      return ret;
    }
    finally
    { 
      if(local_peer != null) { RailConverter.Cpp2Csharp(ptr_local_peer, local_peer); }
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
    }
  }

  /// <summary>
  /// local_peer is an input and is copied in, while remote_peer is an output. remote_peer's native
  /// object starts fresh and its contents are copied back after the call. data_buf is passed as a
  /// managed array, so any bytes the native side writes land in the caller's array.
  /// </summary>
  public virtual RailResult ReadData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len, uint message_type) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_ReadData__SWIG_0(swigCPtr_, ptr_local_peer, ptr_remote_peer, data_buf, data_len, message_type);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
      // remote_peer is copied out before its native object is deleted; reversing these two lines
      // would read freed memory.
      if(remote_peer != null) { RailConverter.Cpp2Csharp(ptr_remote_peer, remote_peer); }
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
    }
  }

  /// <summary>
  /// Same as the five-argument ReadData, but it calls the SWIG_1 native entry, which has no message
  /// type.
  /// </summary>
  public virtual RailResult ReadData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_ReadData__SWIG_1(swigCPtr_, ptr_local_peer, ptr_remote_peer, data_buf, data_len);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
      if(remote_peer != null) { RailConverter.Cpp2Csharp(ptr_remote_peer, remote_peer); }
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
    }
  }

  /// <summary>
  /// Only the local peer is marshalled, as an input. message_type goes through as a plain uint.
  /// </summary>
  public virtual RailResult BlockMessageType(RailID local_peer, uint message_type) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_BlockMessageType(swigCPtr_, ptr_local_peer, message_type);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
    }
  }

  /// <summary>
  /// Mirror of BlockMessageType with the same single-peer marshalling and cleanup.
  /// </summary>
  public virtual RailResult UnblockMessageType(RailID local_peer, uint message_type) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_UnblockMessageType(swigCPtr_, ptr_local_peer, message_type);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
    }
  }

  /// <summary>
  /// Both peers are inputs copied into temporaries and freed afterwards; nothing flows back to the
  /// caller except the result code.
  /// </summary>
  public virtual RailResult CloseSession(RailID local_peer, RailID remote_peer) {
    IntPtr ptr_local_peer = (local_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(local_peer != null) { RailConverter.Csharp2Cpp(local_peer, ptr_local_peer); }
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(remote_peer != null) { RailConverter.Csharp2Cpp(remote_peer, ptr_remote_peer); }
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_CloseSession(swigCPtr_, ptr_local_peer, ptr_remote_peer);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_local_peer);
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
    }
  }

  /// <summary>
  /// domain is passed as a managed string. ip_list is an output: a native string array is
  /// allocated, filled by the native call, and copied into the caller's list in finally. If ip_list
  /// is null, IntPtr.Zero is passed and no copy-back happens.
  /// </summary>
  public virtual RailResult ResolveHostname(string domain, System.Collections.Generic.List<string> ip_list) {
    IntPtr ptr_ip_list = (ip_list != null) ? RAIL_API_PINVOKE.new_RailArrayRailString__SWIG_0() : IntPtr.Zero;
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_ResolveHostname(swigCPtr_, domain, ptr_ip_list);
      return ret;
    }
    finally
    { 
      if(ip_list != null) { RailConverter.Cpp2Csharp(ptr_ip_list, ip_list); }
      RAIL_API_PINVOKE.delete_RailArrayRailString(ptr_ip_list);
    }
  }

  /// <summary>
  /// remote_peer is an input. session_state is an output object that is filled in place, so the
  /// caller must pass a non-null instance to receive the state. With null, IntPtr.Zero is passed
  /// and only the result code comes back.
  /// </summary>
  public virtual RailResult GetSessionState(RailID remote_peer, RailNetworkSessionState session_state) {
    IntPtr ptr_remote_peer = (remote_peer != null) ? RAIL_API_PINVOKE.new_RailID__SWIG_0() : IntPtr.Zero;
    if(remote_peer != null) { RailConverter.Csharp2Cpp(remote_peer, ptr_remote_peer); }
    IntPtr ptr_session_state = (session_state != null) ? RAIL_API_PINVOKE.new_RailNetworkSessionState__SWIG_0() : IntPtr.Zero;
    try
    {
      RailResult ret = (RailResult)RAIL_API_PINVOKE.IRailNetwork_GetSessionState(swigCPtr_, ptr_remote_peer, ptr_session_state);
      return ret;
    }
    finally
    {
      RAIL_API_PINVOKE.delete_RailID(ptr_remote_peer);
      // The state is copied out before its native object is deleted, the same order that ReadData
      // uses for remote_peer.
      if(session_state != null) { RailConverter.Cpp2Csharp(ptr_session_state, session_state); }
      RAIL_API_PINVOKE.delete_RailNetworkSessionState(ptr_session_state);
    }
  }

}

}
