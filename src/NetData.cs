/*
 * State of one connection as seen by both the network thread and the main thread: endpoint, flags,
 * a receive buffer with its fill counters, three packet lists and a receive time limit. Errors are
 * stored as a deferred action rather than called at once. Header offsets match the summary's
 * format: two length bytes, mid at index 2 and aid at 3, four bytes in all.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

/// <summary>
/// 一条连接的数据：地址、协议标记、缓冲区、消息队列、接收计时和留给主线程的错误
/// 包格式：2字节长度（mid+aid+JSON的长度）、mid、aid、JSON
/// </summary>
public class NetData
{
	//接收时限（秒），每次超时增加，收到回复后重置
	private const float RECEIVE_TIME_LIMIT = 3f;
	private const float RECEIVE_TIME_ADD = 3f;

	public readonly int BUFFER_LENGTH = 8192;
	public readonly int HEAD_LENGTH = 4;
	public readonly int OTHER_LENGTH = 2;
	public readonly int MID_INDEX = 2;
	public readonly int AID_INDEX = 3;

	public string ip;
	public int port;
	public bool isShortClient;
	public bool isByteEncrypt;
	public string protocolInfo;
	public NetStatus netState = NetStatus.NONE;
	public TcpClient tcpClient;
	public byte[] buffer;
	//已收到的数据长度
	public int packetLength;
	//当前包的长度（未知时为缓冲区长度）
	public int dataLength;
	public Action ConnectOverEvent;
	public Action errorAction;
	public NetPacket lastCallPacket;
	public List<NetPacket> callPacketList = new List<NetPacket>();
	public List<NetPacket> sendPacketList = new List<NetPacket>();
	public List<NetPacket> backPacketList = new List<NetPacket>();
	public NetDataMonitor netDataMonitor = new NetDataMonitor();

	private Action<string> errorCallBack;
	private float receiveTimeLimit = RECEIVE_TIME_LIMIT;

	public class NetDataMonitor
	{
		public bool isTiming;
		public float monitorStartTime;
	}

	public NetData(string _ip, int _port, bool _isShortClient, bool _isByteEncrypt, string _protocolInfo, Action<string> _errorCallBack)
	{
		ip = _ip;
		port = _port;
		isShortClient = _isShortClient;
		isByteEncrypt = _isByteEncrypt;
		protocolInfo = _protocolInfo;
		errorCallBack = _errorCallBack;
		buffer = new byte[BUFFER_LENGTH];
		dataLength = BUFFER_LENGTH;
	}

	//在网络线程记下错误，由主线程的CallBackError执行
	public void ErrorCallBack(string errorInfo)
	{
		// Only the latest error is kept: a second error before the main thread runs errorAction
		// replaces the first.
		errorAction = () => errorCallBack(errorInfo);
	}

	//重连后重新发送最后一个消息
	public void RestartSend()
	{
		if (lastCallPacket != null)
		{
			NetTransport.SendStart(lastCallPacket, this);
		}
	}

	/// <summary>
	/// Each timeout adds 3 seconds: 3, then 6, then 9 after two timeouts, back to 3 once
	/// CleanReceiveTimeLimit runs.
	/// </summary>
	public void AddReceiveTimeLimit()
	{
		receiveTimeLimit += RECEIVE_TIME_ADD;
	}

	public void CleanReceiveTimeLimit()
	{
		receiveTimeLimit = RECEIVE_TIME_LIMIT;
	}

	public float GetReceiveTimeLimit()
	{
		return receiveTimeLimit;
	}
}
