/*
 * Tests the TCP layer: NetData connections are pointed at the Harness game server or at listeners
 * the tests drive themselves, and packets are pushed through callPacketList. Peer and the
 * split-frame test play the server side on a background task: they read the line the client sends
 * first, then a frame made of a two-byte big-endian length and that many bytes. The tests cover
 * short and long connections, frames split across reads, connect and reply timeouts, and errors
 * that reach Lua as socketError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiniJSON2;
using Xunit;

public class NetworkTests
{
	//a test's own peer: the protocol line and one frame from each connection, then the answer given
	static List<byte[]> Peer(TcpListener listener, params Func<byte[], byte[]>[] answers)
	{
		// Frames are added from the background task and read by the test thread, hence the lock
		// below.
		List<byte[]> received = new List<byte[]>();
		listener.Start();
		Task.Run(() =>
		{
			List<TcpClient> clients = new List<TcpClient>();
			foreach (Func<byte[], byte[]> answer in answers)
			{
				TcpClient client = listener.AcceptTcpClient();
				clients.Add(client);
				NetworkStream stream = client.GetStream();
				// Skips the text line the client sends before its first frame on a connection.
				while (stream.ReadByte() != '\n')
				{
				}
				byte[] head = new byte[2];
				stream.ReadExactly(head, 0, 2);
				// The two header bytes give the length of the rest: for 0x00 0x0B, eleven more
				// bytes follow, and the frame kept is all thirteen.
				byte[] frame = head.Concat(new byte[(head[0] << 8) + head[1]]).ToArray();
				stream.ReadExactly(frame, 2, frame.Length - 2);
				lock (received)
				{
					received.Add(frame);
				}
				// A null answer sends nothing, so the client waits until its reply time limit runs
				// out.
				byte[] reply = answer(frame);
				//an empty answer closes the connection
				if (reply != null && reply.Length == 0)
				{
					client.Close();
				}
				else if (reply != null)
				{
					stream.Write(reply, 0, reply.Length);
				}
			}
		});
		return received;
	}

	static int PortOf(TcpListener listener)
	{
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	//a chat frame as a server sends it: length, mid 0, aid 1, XOR-82 JSON
	static byte[] ChatFrame(string json)
	{
		// Every byte of the UTF-8 JSON is XORed with 82.
		byte[] body = Encoding.UTF8.GetBytes(json).Select(b => (byte)(b ^ 82)).ToArray();
		// The length counts the two id bytes plus the body: for {"n":2}, seven body bytes give a
		// length of 9, so the frame is 0, 9, 0, 1 and seven body bytes, eleven bytes in all.
		return new byte[] { (byte)((body.Length + 2) >> 8), (byte)((body.Length + 2) & 0xff), 0, 1 }.Concat(body).ToArray();
	}

	[Fact]
	public void ShortClientSendsAPacketRunsItsReplyCallbackAndCloses()
	{
		using (Harness h = new Harness())
		{
			NetTransport.netData = new NetData("127.0.0.1", h.server.tcpPort, true, true, "game", null);
			string reply = null;
			NetTransport.netData.callPacketList.Add(new NetPacket(3, 7, "{\"hp\":5}", r => reply = r));
			Assert.True(Harness.Until(() => reply != null));
			Assert.Equal("{\"hp\":5}", new JSON { serialized = reply }.ToString("Request"));
			// A short connection closes itself after its one reply and drops its tcpClient.
			Assert.True(Harness.Until(() => NetTransport.netData.netState == NetStatus.CLOSE_CONNECT));
			Assert.Null(NetTransport.netData.tcpClient);
		}
	}

	[Fact]
	public void LongClientTurnsEachChatFrameIntoAChatPacketForLua()
	{
		using (Harness h = new Harness())
		{
			h.StartLua();
			NetData chat = new NetData("127.0.0.1", h.server.tcpPort, false, true, "chat", null);
			chat.callPacketList.Add(new NetPacket(0, 1, "{\"say\":\"hello\"}", null));
			Assert.True(Harness.Until(() =>
			{
				// A long connection is not driven by NetTransport.netData, so the test pumps
				// sending and receiving itself on each poll.
				NetTransport.CallFunction(chat);
				NetTransport.CallBackFunction(chat);
				return Harness.Lua("chat") != null;
			}));
			Assert.Equal("{\"say\":\"hello\"}", Harness.Lua("chat"));
			// Unlike a short client, the chat connection stays open after a reply.
			Assert.NotNull(chat.tcpClient);
		}
	}

	[Fact]
	public void ALongClientReadsFramesThatArriveSplitAcrossReads()
	{
		using (Harness h = new Harness())
		{
			h.StartLua();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The frame for {"n":10} is twelve bytes, so taking three bytes of the next frame cuts
			// it inside its header, after the length and one id byte.
			byte[] one = ChatFrame("{\"n\":10}"), two = ChatFrame("{\"n\":2}"), three = ChatFrame("{\"n\":3}");
			//each packet the client sends is answered in two writes, a moment apart: first a whole
			//frame with the start of the next, then, after a second send, one frame in two parts
			byte[][][] answers = {
				new[] { one.Concat(two.Take(3)).ToArray(), two.Skip(3).ToArray() },
				new[] { three.Take(5).ToArray(), three.Skip(5).ToArray() } };
			Task.Run(() =>
			{
				NetworkStream stream = listener.AcceptTcpClient().GetStream();
				foreach (byte[][] answer in answers)
				{
					while (stream.ReadByte() != '\n')
					{
					}
					// Each {} packet arrives as a line and then six bytes; this peer expects that
					// exact size.
					stream.ReadExactly(new byte[6], 0, 6);
					foreach (byte[] part in answer)
					{
						stream.Write(part, 0, part.Length);
						// The pause puts each part in a separate read on the client.
						Thread.Sleep(300);
					}
				}
			});
			NetData chat = new NetData("127.0.0.1", PortOf(listener), false, true, "chat", null);
			List<object> heard = new List<object>();
			foreach (string last in new[] { "{\"n\":2}", "{\"n\":3}" })
			{
				chat.callPacketList.Add(new NetPacket(0, 1, "{}", null));
				Assert.True(Harness.Until(() =>
				{
					NetTransport.CallFunction(chat);
					NetTransport.CallBackFunction(chat);
					// Only new values are kept, so heard records each chat frame once, in arrival
					// order.
					if (Harness.Lua("chat") != null && !heard.Contains(Harness.Lua("chat")))
					{
						heard.Add(Harness.Lua("chat"));
					}
					return last.Equals(Harness.Lua("chat"));
				}, 5f), last);
			}
			// All three frames arriving whole and in order shows the reader keeps partial bytes
			// until the rest arrives.
			Assert.Equal(new object[] { "{\"n\":10}", "{\"n\":2}", "{\"n\":3}" }, heard);
			listener.Stop();
		}
	}

	[Fact]
	public void AConnectThatTimesOutIsStartedAgainAndTheOldOneIsLeft()
	{
		using (Harness h = new Harness())
		{
			//a listener whose queue is full: a connect waits past the time limit
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			// A backlog of 0, filled by the client below, leaves the next connect waiting past the
			// time limit.
			listener.Start(0);
			TcpClient waiting = new TcpClient("127.0.0.1", PortOf(listener));
			NetTransport.netData = new NetData("127.0.0.1", PortOf(listener), true, true, "game", null);
			string reply = null;
			NetTransport.netData.callPacketList.Add(new NetPacket(5, 2, "{\"a\":1}", r => reply = r));
			// The receive time limit rises above 3 seconds once a connect has timed out and been
			// started again.
			Assert.True(Harness.Until(() => NetTransport.netData.GetReceiveTimeLimit() > 3f));
			Harness.Until(() => false, 0.5f);
			Assert.NotEqual(NetStatus.CONNECTED, NetTransport.netData.netState);
			// Accepting and closing the queued connection frees the listener for the new connect.
			listener.AcceptTcpClient().Close();
			// The echo peer returns the frame unchanged, so the callback gets the payload itself.
			Peer(listener, frame => frame);
			Assert.True(Harness.Until(() => reply != null));
			Assert.Equal("{\"a\":1}", reply);
			waiting.Close();
			listener.Stop();
		}
	}

	[Fact]
	public void AReplyThatDoesNotComeInTimeReconnectsAndSendsAgain()
	{
		using (Harness h = new Harness())
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			// The first connection gets no answer and the second echoes; both frames are kept for
			// comparison.
			List<byte[]> received = Peer(listener, frame => null, frame => frame);
			NetTransport.netData = new NetData("127.0.0.1", PortOf(listener), true, true, "game", null);
			string reply = null;
			NetTransport.netData.callPacketList.Add(new NetPacket(5, 2, "{\"a\":1}", r => reply = r));
			Assert.True(Harness.Until(() => reply != null));
			Assert.Equal("{\"a\":1}", reply);
			Assert.Equal(2, received.Count);
			// The frame sent again after reconnecting is byte for byte the first one.
			Assert.Equal(received[0], received[1]);
			// After a reply arrives, the time limit is back at 3 seconds.
			Assert.Equal(3f, NetTransport.netData.GetReceiveTimeLimit());
			listener.Stop();
		}
	}

	[Fact]
	public void ABadFrameLengthClosesAndReachesTheLuaSocketError()
	{
		using (Harness h = new Harness())
		{
			h.StartLua();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			// The answer declares a length of 0xffff but carries two bytes, which the client
			// rejects.
			Peer(listener, frame => new byte[] { 0xff, 0xff, 1, 1 });
			NetInfo.Public_IP = "127.0.0.1";
			// Init builds netData from NetInfo.Public_IP, so that is set first and the port is
			// replaced afterwards.
			NetTransport.Init();
			NetTransport.netData.port = PortOf(listener);
			NetTransport.netData.callPacketList.Add(new NetPacket(1, 1, "{}", null));
			Assert.True(Harness.Until(() => Harness.Lua("socketError") != null));
			Assert.Equal("ReceiveCallBackError", Harness.Lua("socketError"));
			Assert.Null(NetTransport.netData.tcpClient);
			listener.Stop();
		}
	}

	[Fact]
	public void AServerThatClosesTheConnectionReachesTheLuaSocketError()
	{
		using (Harness h = new Harness())
		{
			h.StartLua();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			// An empty answer makes Peer close the connection right after reading the frame.
			Peer(listener, frame => new byte[0]);
			NetInfo.Public_IP = "127.0.0.1";
			NetTransport.Init();
			NetTransport.netData.port = PortOf(listener);
			NetTransport.netData.callPacketList.Add(new NetPacket(1, 1, "{}", null));
			Assert.True(Harness.Until(() => Harness.Lua("socketError") != null, 5f));
			Assert.Null(NetTransport.netData.tcpClient);
			listener.Stop();
		}
	}
}
