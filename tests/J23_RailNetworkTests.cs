using System.Text;
using rail;
using Xunit;

// The rail wrapper over the native network stand-in, made as the SDK's factory makes it: from the
// native handle, through the internal constructor (InternalsVisibleTo in src/Game.csproj).
public class J23_RailNetworkTests
{
	static ulong nextPeer = 1000;

	static (IRailNetworkImpl net, RailID id) Peer()
	{
		ulong id = ++nextPeer;
		return (new IRailNetworkImpl(RAIL_API_PINVOKE.CreateNetwork(id)), new RailID(id));
	}

	static byte[] Bytes(string s) => Encoding.ASCII.GetBytes(s);

	static string Read(IRailNetworkImpl net, RailID local, RailID from, uint len, uint? type = null)
	{
		var buf = new byte[64];
		var result = type == null ? net.ReadData(local, from, buf, len) : net.ReadData(local, from, buf, len, type.Value);
		Assert.Equal(RailResult.kSuccess, result);
		return Encoding.ASCII.GetString(buf, 0, (int)len);
	}

	[Fact]
	public void J23_RailNetworkCalls()
	{
		var (a, aId) = Peer();
		var (b, bId) = Peer();

		// The first message is a session request: nothing arrives until b accepts it.
		Assert.Equal(RailResult.kSuccess, a.SendData(aId, bId, Bytes("hello!"), 5, 7));
		Assert.False(b.IsDataReady(bId, out uint len, out uint type));
		Assert.Equal(RailResult.kSuccess, b.AcceptSessionRequest(bId, aId));
		Assert.True(b.IsDataReady(bId, out len, out type));
		Assert.Equal((5u, 7u), (len, type));
		var from = new RailID();
		Assert.Equal("hello", Read(b, bId, from, len, type));
		Assert.Equal(aId.id_, from.id_);

		// The overloads without a type use type 0; reliable data arrives the same way.
		Assert.Equal(RailResult.kSuccess, a.SendData(aId, bId, Bytes("plain"), 5));
		Assert.Equal(RailResult.kSuccess, a.SendReliableData(aId, bId, Bytes("sure"), 4, 3));
		Assert.Equal(RailResult.kSuccess, a.SendReliableData(aId, bId, Bytes("also"), 4));
		Assert.True(b.IsDataReady(bId, out len));
		Assert.Equal("plain", Read(b, bId, from, len));
		Assert.Equal("also", Read(b, bId, from, 4));
		Assert.Equal("sure", Read(b, bId, from, 4, 3));
		Assert.False(b.IsDataReady(bId, out len));

		var state = new RailNetworkSessionState();
		Assert.Equal(RailResult.kSuccess, a.GetSessionState(bId, state));
		Assert.True(state.is_connection_active);
		Assert.Equal(18ul, state.bytes_sent);
		Assert.Equal(RailResult.kSuccess, b.GetSessionState(aId, state));
		Assert.Equal(18ul, state.bytes_received);

		Assert.Equal(RailResult.kSuccess, b.CloseSession(bId, aId));
		Assert.Equal(RailResult.kErrorNetworkNoSession, a.GetSessionState(bId, state));
		Assert.Equal(RailResult.kErrorNetworkNoSession, b.CloseSession(bId, aId));
	}

	[Fact]
	public void Peers_CopiedInAndOutAsTheCommentsSay()
	{
		var (a, aId) = Peer();
		var (b, bId) = Peer();
		Assert.Equal(RailResult.kErrorNetworkNoSessionRequest, b.AcceptSessionRequest(bId, aId));

		// Inputs go in and are never written back: a wrong local peer is refused, null is no peer.
		var stranger = new RailID(42);
		Assert.Equal(RailResult.kErrorInvalidParam, a.SendData(stranger, bId, Bytes("x"), 1, 1));
		Assert.Equal(42ul, stranger.id_);
		Assert.Equal(RailResult.kErrorInvalidParam, a.SendData(aId, null, Bytes("x"), 1, 1));
		Assert.Equal(RailResult.kErrorInvalidParam, b.AcceptSessionRequest(null, aId));
		Assert.Equal(RailResult.kSuccess, a.SendData(aId, bId, Bytes("x"), 1, 1));
		Assert.Equal(RailResult.kSuccess, b.AcceptSessionRequest(bId, aId));

		// IsDataReady's local peer is only an output: whatever the caller holds, it gets b's id.
		var local = new RailID(42);
		Assert.True(b.IsDataReady(local, out _, out _));
		Assert.Equal(bId.id_, local.id_);
		Assert.True(b.IsDataReady(null, out _));

		// ReadData's remote peer is only an output: the sender replaces what it held.
		var remote = new RailID(42);
		Assert.Equal("x", Read(b, bId, remote, 1, 1));
		Assert.Equal(aId.id_, remote.id_);
		Assert.Equal(RailResult.kSuccess, a.GetSessionState(bId, null));
	}

	[Fact]
	public void BlockedMessageType_NotDelivered_UntilUnblocked()
	{
		var (a, aId) = Peer();
		var (b, bId) = Peer();

		Assert.Equal(RailResult.kSuccess, b.BlockMessageType(bId, 9));
		a.SendData(aId, bId, Bytes("lost"), 4, 9);
		b.AcceptSessionRequest(bId, aId);
		Assert.False(b.IsDataReady(bId, out _, out _));
		Assert.Equal(RailResult.kErrorNetworkNoAvailableDataToRead, b.ReadData(bId, new RailID(), new byte[8], 8, 9));
		// Other types still arrive; the block belongs to the local peer given.
		a.SendData(aId, bId, Bytes("kept"), 4, 8);
		Assert.Equal("kept", Read(b, bId, new RailID(), 4, 8));
		Assert.Equal(RailResult.kErrorInvalidParam, b.BlockMessageType(aId, 9));

		Assert.Equal(RailResult.kSuccess, b.UnblockMessageType(bId, 9));
		a.SendData(aId, bId, Bytes("back"), 4, 9);
		Assert.True(b.IsDataReady(bId, out uint len, out uint type));
		Assert.Equal("back", Read(b, bId, new RailID(), len, type));
	}
}
