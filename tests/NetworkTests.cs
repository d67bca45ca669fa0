using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MiniJSON2;
using Xunit;

public class NetworkTests
{
	//a test's own peer: the protocol line and one frame from each connection, then the answer given
	static List<byte[]> Peer(TcpListener listener, params Func<byte[], byte[]>[] answers)
	{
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
				while (stream.ReadByte() != '\n')
				{
				}
				byte[] head = new byte[2];
				stream.ReadExactly(head, 0, 2);
				byte[] frame = head.Concat(new byte[(head[0] << 8) + head[1]]).ToArray();
				stream.ReadExactly(frame, 2, frame.Length - 2);
				lock (received)
				{
					received.Add(frame);
				}
				byte[] reply = answer(frame);
				if (reply != null)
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
				NetTransport.CallFunction(chat);
				NetTransport.CallBackFunction(chat);
				return Harness.Lua("chat") != null;
			}));
			Assert.Equal("{\"say\":\"hello\"}", Harness.Lua("chat"));
			Assert.NotNull(chat.tcpClient);
		}
	}

	[Fact]
	public void AReplyThatDoesNotComeInTimeReconnectsAndSendsAgain()
	{
		using (Harness h = new Harness())
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			List<byte[]> received = Peer(listener, frame => null, frame => frame);
			NetTransport.netData = new NetData("127.0.0.1", PortOf(listener), true, true, "game", null);
			string reply = null;
			NetTransport.netData.callPacketList.Add(new NetPacket(5, 2, "{\"a\":1}", r => reply = r));
			Assert.True(Harness.Until(() => reply != null));
			Assert.Equal("{\"a\":1}", reply);
			Assert.Equal(2, received.Count);
			Assert.Equal(received[0], received[1]);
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
			Peer(listener, frame => new byte[] { 0xff, 0xff, 1, 1 });
			NetInfo.Public_IP = "127.0.0.1";
			NetTransport.Init();
			NetTransport.netData.port = PortOf(listener);
			NetTransport.netData.callPacketList.Add(new NetPacket(1, 1, "{}", null));
			Assert.True(Harness.Until(() => Harness.Lua("socketError") != null));
			Assert.Equal("ReceiveCallBackError", Harness.Lua("socketError"));
			Assert.Null(NetTransport.netData.tcpClient);
			listener.Stop();
		}
	}
}
