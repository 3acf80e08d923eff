// Stand-in for the rail SDK: the managed types IRailNetworkImpl uses, and RAIL_API_PINVOKE as an in-process
// loopback network (handle table, sessions opened by accepting requests, per-peer message queues, blocked types).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace rail
{
    public class RailObject
    {
        protected IntPtr swigCPtr_;
    }

    public class RailID
    {
        public ulong id_;
        public RailID() { }
        public RailID(ulong id) { id_ = id; }
    }

    public class RailNetworkSessionState
    {
        public bool is_connection_active;
        public ulong bytes_sent;
        public ulong bytes_received;
    }

    public enum RailResult
    {
        kSuccess = 0,
        kErrorInvalidParam = 2,
        kErrorNetworkRemotePeerOffline = 3,
        kErrorNetworkNoSessionRequest = 4,
        kErrorNetworkNoSession = 5,
        kErrorNetworkNoAvailableDataToRead = 6,
        kErrorNetworkBufferTooSmall = 7,
        kErrorNetworkHostnameNotResolved = 8,
    }

    public interface IRailNetwork
    {
        RailResult AcceptSessionRequest(RailID local_peer, RailID remote_peer);
        RailResult SendData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len, uint message_type);
        RailResult SendData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len);
        RailResult SendReliableData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len, uint message_type);
        RailResult SendReliableData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len);
        bool IsDataReady(RailID local_peer, out uint data_len, out uint message_type);
        bool IsDataReady(RailID local_peer, out uint data_len);
        RailResult ReadData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len, uint message_type);
        RailResult ReadData(RailID local_peer, RailID remote_peer, byte[] data_buf, uint data_len);
        RailResult BlockMessageType(RailID local_peer, uint message_type);
        RailResult UnblockMessageType(RailID local_peer, uint message_type);
        RailResult CloseSession(RailID local_peer, RailID remote_peer);
        RailResult ResolveHostname(string domain, List<string> ip_list);
        RailResult GetSessionState(RailID remote_peer, RailNetworkSessionState session_state);
    }

    public static class RailConverter
    {
        public static void Csharp2Cpp(RailID id, IntPtr ptr) { RAIL_API_PINVOKE.Get<RAIL_API_PINVOKE.IdBox>(ptr).value = id.id_; }

        public static void Cpp2Csharp(IntPtr ptr, RailID id) { id.id_ = RAIL_API_PINVOKE.Get<RAIL_API_PINVOKE.IdBox>(ptr).value; }

        public static void Cpp2Csharp(IntPtr ptr, List<string> list)
        {
            list.Clear();
            list.AddRange(RAIL_API_PINVOKE.Get<List<string>>(ptr));
        }

        public static void Cpp2Csharp(IntPtr ptr, RailNetworkSessionState state)
        {
            var s = RAIL_API_PINVOKE.Get<RailNetworkSessionState>(ptr);
            state.is_connection_active = s.is_connection_active;
            state.bytes_sent = s.bytes_sent;
            state.bytes_received = s.bytes_received;
        }
    }

    // The "native library": handles are keys of a table of managed objects.
    public static class RAIL_API_PINVOKE
    {
        internal class IdBox { public ulong value; }

        class Message { public ulong from; public uint type; public byte[] data; }

        class Session { public bool active; public ulong sent, received; public List<Message> held = new List<Message>(); }

        class Network
        {
            public ulong peer;
            public readonly Dictionary<ulong, Session> sessions = new Dictionary<ulong, Session>();
            public readonly List<Message> inbox = new List<Message>();
            public readonly HashSet<uint> blocked = new HashSet<uint>();
        }

        static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        static readonly Dictionary<ulong, Network> peers = new Dictionary<ulong, Network>();
        static long nextHandle = 0x1000;

        static IntPtr Add(object o)
        {
            var h = new IntPtr(nextHandle += 8);
            handles[h] = o;
            return h;
        }

        internal static T Get<T>(IntPtr h) where T : class
        {
            return handles.TryGetValue(h, out var o) ? o as T : null;
        }

        static void Delete(IntPtr h) { handles.Remove(h); }

        // Host-only: a network object for a local peer, to be wrapped as `new IRailNetworkImpl(ptr)`.
        public static IntPtr CreateNetwork(ulong localPeerId)
        {
            var n = new Network { peer = localPeerId };
            peers[localPeerId] = n;
            return Add(n);
        }

        public static IntPtr new_RailID__SWIG_0() { return Add(new IdBox()); }
        public static void delete_RailID(IntPtr p) { Delete(p); }
        public static IntPtr new_RailArrayRailString__SWIG_0() { return Add(new List<string>()); }
        public static void delete_RailArrayRailString(IntPtr p) { Delete(p); }
        public static IntPtr new_RailNetworkSessionState__SWIG_0() { return Add(new RailNetworkSessionState()); }
        public static void delete_RailNetworkSessionState(IntPtr p) { Delete(p); }

        // The network behind `self`, when `local` names its own peer.
        static Network Local(IntPtr self, IntPtr local)
        {
            var n = Get<Network>(self);
            var id = Get<IdBox>(local);
            return n != null && id != null && id.value == n.peer ? n : null;
        }

        static Session SessionOf(Network n, ulong remote)
        {
            if (!n.sessions.TryGetValue(remote, out var s))
                n.sessions[remote] = s = new Session();
            return s;
        }

        static void Deliver(Network to, Message m)
        {
            if (!to.blocked.Contains(m.type))
                to.inbox.Add(m);
        }

        public static int IRailNetwork_AcceptSessionRequest(IntPtr self, IntPtr local_peer, IntPtr remote_peer)
        {
            var n = Local(self, local_peer);
            var remote = Get<IdBox>(remote_peer);
            if (n == null || remote == null) return (int)RailResult.kErrorInvalidParam;
            if (!n.sessions.ContainsKey(remote.value)) return (int)RailResult.kErrorNetworkNoSessionRequest;
            Activate(n, remote.value);
            if (peers.TryGetValue(remote.value, out var other)) Activate(other, n.peer);
            return (int)RailResult.kSuccess;
        }

        static void Activate(Network n, ulong remote)
        {
            var s = SessionOf(n, remote);
            s.active = true;
            foreach (var m in s.held) Deliver(n, m);
            s.held.Clear();
        }

        static int Send(IntPtr self, IntPtr local_peer, IntPtr remote_peer, byte[] data_buf, uint data_len, uint type)
        {
            var n = Local(self, local_peer);
            var remote = Get<IdBox>(remote_peer);
            if (n == null || remote == null || data_buf == null || data_len > data_buf.Length)
                return (int)RailResult.kErrorInvalidParam;
            if (!peers.TryGetValue(remote.value, out var to)) return (int)RailResult.kErrorNetworkRemotePeerOffline;
            var m = new Message { from = n.peer, type = type, data = data_buf.Take((int)data_len).ToArray() };
            SessionOf(n, to.peer).sent += data_len;
            var incoming = SessionOf(to, n.peer);
            if (incoming.active) Deliver(to, m);
            else incoming.held.Add(m); // a session request until the receiver accepts it
            return (int)RailResult.kSuccess;
        }

        public static int IRailNetwork_SendData__SWIG_0(IntPtr self, IntPtr local_peer, IntPtr remote_peer, byte[] data_buf, uint data_len, uint message_type)
            => Send(self, local_peer, remote_peer, data_buf, data_len, message_type);

        public static int IRailNetwork_SendData__SWIG_1(IntPtr self, IntPtr local_peer, IntPtr remote_peer, byte[] data_buf, uint data_len)
            => Send(self, local_peer, remote_peer, data_buf, data_len, 0);

        // In-process delivery is always reliable and ordered.
        public static int IRailNetwork_SendReliableData__SWIG_0(IntPtr self, IntPtr local_peer, IntPtr remote_peer, byte[] data_buf, uint data_len, uint message_type)
            => Send(self, local_peer, remote_peer, data_buf, data_len, message_type);

        public static int IRailNetwork_SendReliableData__SWIG_1(IntPtr self, IntPtr local_peer, IntPtr remote_peer, byte[] data_buf, uint data_len)
            => Send(self, local_peer, remote_peer, data_buf, data_len, 0);

        public static bool IRailNetwork_IsDataReady__SWIG_0(IntPtr self, IntPtr local_peer, out uint data_len, out uint message_type)
        {
            data_len = 0;
            message_type = 0;
            var n = Get<Network>(self);
            if (n == null) return false;
            var local = Get<IdBox>(local_peer);
            if (local != null) local.value = n.peer;
            if (n.inbox.Count == 0) return false;
            data_len = (uint)n.inbox[0].data.Length;
            message_type = n.inbox[0].type;
            return true;
        }

        public static bool IRailNetwork_IsDataReady__SWIG_1(IntPtr self, IntPtr local_peer, out uint data_len)
            => IRailNetwork_IsDataReady__SWIG_0(self, local_peer, out data_len, out _);

        public static int IRailNetwork_ReadData__SWIG_0(IntPtr self, IntPtr local_peer, IntPtr remote_peer, byte[] data_buf, uint data_len, uint message_type)
        {
            var n = Local(self, local_peer);
            if (n == null || data_buf == null) return (int)RailResult.kErrorInvalidParam;
            var m = n.inbox.FirstOrDefault(x => x.type == message_type);
            if (m == null) return (int)RailResult.kErrorNetworkNoAvailableDataToRead;
            if (m.data.Length > Math.Min(data_len, (uint)data_buf.Length)) return (int)RailResult.kErrorNetworkBufferTooSmall;
            n.inbox.Remove(m);
            Array.Copy(m.data, data_buf, m.data.Length);
            SessionOf(n, m.from).received += (ulong)m.data.Length;
            var remote = Get<IdBox>(remote_peer);
            if (remote != null) remote.value = m.from;
            return (int)RailResult.kSuccess;
        }

        public static int IRailNetwork_ReadData__SWIG_1(IntPtr self, IntPtr local_peer, IntPtr remote_peer, byte[] data_buf, uint data_len)
            => IRailNetwork_ReadData__SWIG_0(self, local_peer, remote_peer, data_buf, data_len, 0);

        public static int IRailNetwork_BlockMessageType(IntPtr self, IntPtr local_peer, uint message_type)
        {
            var n = Local(self, local_peer);
            if (n == null) return (int)RailResult.kErrorInvalidParam;
            n.blocked.Add(message_type);
            return (int)RailResult.kSuccess;
        }

        public static int IRailNetwork_UnblockMessageType(IntPtr self, IntPtr local_peer, uint message_type)
        {
            var n = Local(self, local_peer);
            if (n == null) return (int)RailResult.kErrorInvalidParam;
            n.blocked.Remove(message_type);
            return (int)RailResult.kSuccess;
        }

        public static int IRailNetwork_CloseSession(IntPtr self, IntPtr local_peer, IntPtr remote_peer)
        {
            var n = Local(self, local_peer);
            var remote = Get<IdBox>(remote_peer);
            if (n == null || remote == null) return (int)RailResult.kErrorInvalidParam;
            if (!n.sessions.Remove(remote.value)) return (int)RailResult.kErrorNetworkNoSession;
            n.inbox.RemoveAll(m => m.from == remote.value);
            if (peers.TryGetValue(remote.value, out var other)) other.sessions.Remove(n.peer);
            return (int)RailResult.kSuccess;
        }

        // Only localhost resolves: there is no network behind this stand-in.
        public static int IRailNetwork_ResolveHostname(IntPtr self, string domain, IntPtr ip_list)
        {
            if (Get<Network>(self) == null) return (int)RailResult.kErrorInvalidParam;
            if (domain != "localhost") return (int)RailResult.kErrorNetworkHostnameNotResolved;
            Get<List<string>>(ip_list)?.Add(IPAddress.Loopback.ToString());
            return (int)RailResult.kSuccess;
        }

        public static int IRailNetwork_GetSessionState(IntPtr self, IntPtr remote_peer, IntPtr session_state)
        {
            var n = Get<Network>(self);
            var remote = Get<IdBox>(remote_peer);
            if (n == null || remote == null) return (int)RailResult.kErrorInvalidParam;
            if (!n.sessions.TryGetValue(remote.value, out var s)) return (int)RailResult.kErrorNetworkNoSession;
            var st = Get<RailNetworkSessionState>(session_state);
            if (st != null)
            {
                st.is_connection_active = s.active;
                st.bytes_sent = s.sent;
                st.bytes_received = s.received;
            }
            return (int)RailResult.kSuccess;
        }
    }
}
