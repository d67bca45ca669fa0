/*
 * Drives TCP exchanges held in NetData from Unity's main loop. Each frame, Update checks for a
 * timeout and reconnects, sends at most one queued packet, runs at most one received callback, and
 * runs any pending error action. The socket callbacks run outside Update: they parse frames and
 * push results into backPacketList under a lock, so packet callbacks run on the main thread. A
 * frame is an optional protocolInfo line, then a header with a two-byte big-endian length and mid
 * and aid bytes, then a JSON payload XORed byte by byte when isByteEncrypt is set. Short clients
 * close after each reply, and long clients keep receiving.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// 网络数据发送和接收类主控
/// </summary>
public class NetTransport : MonoBehaviour {
    //网络交互加密值（收发信息时使用^82位运算）
    private const byte NET_ENCRYPT_VALUE                    = 82;
    //当前计时
    static float nowTiming                                  = 0;
    //临时网络数据，玩家整个游戏运行时网络在临时网络管住时一直不会断掉
    public static NetData netData;

    /// <summary>
    /// 临时网络数据的启动方法
    /// </summary>
    void Start()
    {
        //设置跳转场景时不删除
        DontDestroyOnLoad(this);
    }

    public static void Init()
    {
        // Creates the one long-lived NetData that Update works on. Every helper that Update calls
        // returns early while netData is null, so nothing happens before Init.
        netData = new NetData(NetInfo.Public_IP, 4043, 
            true, true,
            NetInfo.Game_Protocol_Info, ErrorCallBack);
    }

    private static void ErrorCallBack(string errorInfo)
    {
        GlobalMain.SocketError(0, errorInfo);
    }

    void Update()
    {
        // Cached once per frame. TimingRun stamps monitorStartTime with this value, even when it
        // is called from socket callbacks, so timer starts have frame granularity.
        nowTiming = Time.realtimeSinceStartup;
        NetTimingFunction(netData);
        CallFunction(netData);
        CallBackFunction(netData);
        CallBackError(netData);
    }

    #region Base Function
    private static DebugLevel GetDebugLevel(NetData _netData)
    {
        // The main connection logs at SOCKET level, and any other NetData logs at SHORT_SOCKET
        // level.
        return _netData == netData ? DebugLevel.SOCKET : DebugLevel.SHORT_SOCKET;
    }

    //连接超时处理
    private static void TimingOut(NetData netData)
    {
        DebugText.Log("TimingOut", GetDebugLevel(netData));
        // Marks the timeout and raises the time limit, then stops the timer without resetting the
        // limit, so consecutive timeouts keep growing the limit until a successful connect or
        // reply calls CleanReceiveTimeLimit. It then reconnects and resends through RestartSend.
        netData.netState = NetStatus.TIME_OUT;
        netData.AddReceiveTimeLimit();
        TimingRun(false, netData, false);
        ConnectStart(netData.RestartSend, netData);
    }

    //断开连接
    public static void CloseConnect(NetData netData)
    {
        if (netData != null && netData.tcpClient != null)
        {
            netData.tcpClient.Close();
            DebugText.Log("CloseConnect", GetDebugLevel(netData));
            // Clearing the reference makes CallFunction see no client and reconnect. Any pending
            // callback on the closed client throws in its End call, and that exception is caught
            // there.
            netData.tcpClient = null;
            netData.netState = NetStatus.CLOSE_CONNECT;
        }
    }

    //连接服务器主控
    public static void ConnectStart(Action ConnectOverFunction, NetData netData)
    {
        // A stopped connection never reconnects until netState changes.
        if (netData.netState == NetStatus.STOP)
        {
            DebugText.Log("ConnectStop", GetDebugLevel(netData));
            return;
        }
        CloseConnect(netData);
        DebugText.Log("ConnectStart", GetDebugLevel(netData));
        netData.ConnectOverEvent = ConnectOverFunction;
        netData.tcpClient = new TcpClient();
        // The old client is closed and the buffer is zeroed before a new attempt starts. The timer
        // then covers the connect itself.
        Array.Clear(netData.buffer, 0, netData.BUFFER_LENGTH);
        //Current net timing tag open.
        TimingRun(true, netData);
        // Captured in a local so that ConnectCallBack can tell whether this attempt is still the
        // current one.
        TcpClient tcpClient = netData.tcpClient;
        tcpClient.Client.BeginConnect(netData.ip, netData.port,
            ar => ConnectCallBack(ar, tcpClient), netData);
    }

    static void ConnectCallBack(IAsyncResult ar, TcpClient tcpClient)
    {
        NetData netData = (NetData)ar.AsyncState;
        try
        {
            tcpClient.Client.EndConnect(ar);
        }
        catch (Exception e)
        {
            //连接失败或已被超时重连关闭时，由计时器重新连接
            DebugText.Log("ConnectCallBack:" + e.Message, GetDebugLevel(netData));
            // The timer keeps running after a failure, so NetTimingFunction later fires TimingOut
            // and retries.
            return;
        }
        //超时重连后，旧连接的回调不再处理
        if (tcpClient != netData.tcpClient)
        {
            return;
        }
        netData.netState = NetStatus.CONNECTED;
        //Current net timing tag close.
        TimingRun(false, netData, true);
        //长连接在连接后开始接收，之后每次收到消息后继续接收
        if (!netData.isShortClient)
        {
            ReceiveStart(netData);
        }
        // The connect hook runs once and is then cleared. It runs from the connect callback, not
        // from Update.
        if (netData.ConnectOverEvent != null)
        {
            netData.ConnectOverEvent();
            netData.ConnectOverEvent = null;
        }
    }

    /// <summary>
    /// 主动发送消息到服务器方法
    /// </summary>
    /// <param name="netPacket"></param>
    public static void SendStart(NetPacket netPacket, NetData netData)
    {
        // Recorded before the connection check. For short clients, CallFunction holds back further
        // sends until a parsed reply clears this field.
        netData.lastCallPacket = netPacket;
        if (netData.tcpClient.Client.Connected)
        {
            DebugText.Log(netPacket.mid + "_" + netPacket.aid 
                + " SendMsg:" + netPacket.json, GetDebugLevel(netData));

            // XOR keeps the length unchanged, so the plain byte count can size the length field.
            byte[] bytes = Encoding.UTF8.GetBytes(netPacket.json);
            byte[] netBytes = bytes;
            if (netData.isByteEncrypt)
            {
                netBytes = NetEncryptOrDecrypt(bytes);
            }
            int protocolInfoLength = 0;
            int downHeadIndex = netData.HEAD_LENGTH;
            byte[] protocolInfoBytes = null;
            //如果是短链接，需要发送大厅协议标记
            if (netData.isShortClient || (netPacket.mid == 0 && netPacket.aid == 1 && !netData.isShortClient))
            {
                protocolInfoLength = netData.protocolInfo.Length + 1;
                downHeadIndex = protocolInfoLength + netData.HEAD_LENGTH;
                protocolInfoBytes = Encoding.UTF8.GetBytes(netData.protocolInfo);
            }
            byte[] newBytes = new byte[netBytes.Length + downHeadIndex];
            netBytes.CopyTo(newBytes, downHeadIndex);
            if (protocolInfoBytes != null)
            {
                protocolInfoBytes.CopyTo(newBytes, 0);
                newBytes[protocolInfoLength - 1] = (byte)'\n';
            }
            //解析出JSON长度
            newBytes[protocolInfoLength] = (byte)((bytes.Length + netData.OTHER_LENGTH) >> 8);
            //发送消息包长度
            newBytes[protocolInfoLength + 1] = (byte)((bytes.Length + netData.OTHER_LENGTH) & 0xff);
            //发送模块类型
            newBytes[protocolInfoLength + netData.MID_INDEX] = (byte)netPacket.mid;
            //发送操作类型
            newBytes[protocolInfoLength + netData.AID_INDEX] = (byte)netPacket.aid;

            // For short clients the timer covers the whole exchange from send until the reply is
            // parsed.
            if (netData.isShortClient)
            {
                //Start Timing.
                TimingRun(true, netData);
            }

            netData.tcpClient.Client.BeginSend(newBytes, 0, newBytes.Length, SocketFlags.None,
                SendCallBack, netData);
        }
        else
        {
            DebugText.Log("SendMsg:Not Connected", GetDebugLevel(netData));
            // When the socket is not connected, the pending queue is dropped and RestartSend is
            // scheduled after the reconnect.
            netData.callPacketList.Clear();
            ConnectStart(netData.RestartSend, netData);
        }
    }

    /// <summary>
    /// 发送消息完毕回调
    /// </summary>
    /// <param name="ar"></param>
    static void SendCallBack(IAsyncResult ar)
    {
        NetData netData = (NetData)ar.AsyncState;
        netData.tcpClient.Client.EndSend(ar);
        //短链接每次发送后接收回复
        if (netData.isShortClient)
        {
            // A short client starts receiving only after its send has finished.
            ReceiveStart(netData);
        }
    }

    /// <summary>
    /// 开始接收服务器消息方法
    /// </summary>
    public static void ReceiveStart(NetData netData)
    {
        if (netData == null || netData.tcpClient == null
            || netData.tcpClient.Client == null || !netData.tcpClient.Client.Connected)
        {
            DebugText.Log("ReceiveStartError", DebugLevel.ERROR);
            netData.ErrorCallBack("ReceiveStartError");
            return;
        }

        // Reads into the buffer after the bytes already held. The read size is capped at
        // dataLength minus packetLength, so while a partial packet is pending, only its remainder
        // is requested.
        netData.tcpClient.Client.BeginReceive(netData.buffer, netData.packetLength, 
            netData.dataLength - netData.packetLength, SocketFlags.None, 
            ReceiveCallBack, netData);
    }

    /// <summary>
    /// 获取到来自服务器消息后的回调
    /// </summary>
    /// <param name="ar"></param>
    static void ReceiveCallBack(IAsyncResult ar)
    {
        NetData netData = (NetData)ar.AsyncState;
        if (netData == null || netData.tcpClient == null)
        {
            DebugText.Log("ReceiveCallBackError", DebugLevel.ERROR);
            netData.ErrorCallBack("ReceiveCallBackError");
            return;
        }

        int dataLength;
        try
        {
            // EndReceive throws if the client was closed while the read was pending.
            dataLength = netData.tcpClient.Client.EndReceive(ar);
        }
        catch (Exception e)
        {
            //连接已关闭（超时重连或断开）时，未完成的接收被取消
            DebugText.Log("ReceiveCallBack:" + e.Message, GetDebugLevel(netData));
            return;
        }
        if (dataLength > 0)
        {
            // Each chunk is added to the bytes held. One chunk may hold several packets or only
            // part of one.
            netData.packetLength += dataLength;

            int mid = 0;
            int aid = 0;
            int packetBeginIndex = 0;

            while (netData.packetLength > 0)
            {
                if (netData.packetLength >= netData.HEAD_LENGTH)
                {
                    //获取包长
                    netData.dataLength = (netData.buffer[packetBeginIndex] << 8) 
                        + netData.buffer[packetBeginIndex + 1] + netData.OTHER_LENGTH;
                    //包长超出缓冲区或小于包头时断开连接
                    if (netData.dataLength > netData.BUFFER_LENGTH
                        || netData.dataLength < netData.HEAD_LENGTH)
                    {
                        DebugText.Log("ReceiveCallBackError", DebugLevel.ERROR);
                        netData.dataLength = netData.BUFFER_LENGTH;
                        netData.packetLength = 0;
                        CloseConnect(netData);
                        netData.ErrorCallBack("ReceiveCallBackError");
                        return;
                    }
                    mid = netData.buffer[netData.MID_INDEX + packetBeginIndex];
                    aid = netData.buffer[netData.AID_INDEX + packetBeginIndex];
                    //已收到JSON包长度大于等于JSON包长度
                    if (netData.dataLength <= netData.packetLength)
                    {
                        byte[] netBytes = netData.buffer;
                        if (netData.isByteEncrypt)
                        {
                            // The whole buffer is XORed into a new array, and then this packet's
                            // slice is decoded from it.
                            netBytes = NetEncryptOrDecrypt(netData.buffer);
                        }
                        // The payload starts HEAD_LENGTH bytes after the packet start and runs to
                        // the packet end.
                        string msg = Encoding.UTF8.GetString(netBytes, netData.HEAD_LENGTH 
                            + packetBeginIndex, netData.dataLength - netData.HEAD_LENGTH);
                        //Stop Timing.
                        if (netData.isShortClient)
                        {
                            TimingRun(false, netData, true);
                        }
                        //Show all msg.
                        DebugText.Log(mid + "_" + aid + " " + msg.Length + " ReceivedMsg:" + msg, GetDebugLevel(netData));
                        //向服务器回调
                        ServerCallBack(netData, mid, aid, msg);
                        //最终可用数据长度
                        netData.packetLength -= netData.dataLength;
                        //记录下一个包的开始位置
                        packetBeginIndex += netData.dataLength;
                        //重置可读取数据长度
                        netData.dataLength = netData.BUFFER_LENGTH;
                        //Current call tag return.
                        netData.lastCallPacket = null;
                    }
                    else
                    {
                        //包未收完，未收完的部分移到缓冲区开头，继续接收包
                        Array.Copy(netData.buffer, packetBeginIndex, netData.buffer, 0, netData.packetLength);
                        ReceiveStart(netData);
                        return;
                    }
                }
                else
                {
                    //包未收完，未收完的部分移到缓冲区开头，继续接收包
                    Array.Copy(netData.buffer, packetBeginIndex, netData.buffer, 0, netData.packetLength);
                    ReceiveStart(netData);
                    return;
                }
            }

            //解决包未粘连时不操作问题
            if (netData.isShortClient)
            {
                CloseConnect(netData);
            }
            else
            {
                ReceiveStart(netData);
                return;
            }
        }
        else
        {
            //服务器已断开连接
            DebugText.Log("ReceiveCallBackError", DebugLevel.ERROR);
            // A zero-byte read means the peer has closed the connection.
            CloseConnect(netData);
            netData.ErrorCallBack("ReceiveCallBackError");
            return;
        }
    }

    //重置数据
    public static void NetDataClear(NetData netData)
    {
        netData.netDataMonitor.isTiming = false;
        // Restores a full-buffer read and an empty buffer, and stops the timer.
        netData.dataLength = netData.BUFFER_LENGTH;
        netData.packetLength = 0;
    }

    //设置计时器
    //isCleanTimeLimit 是否重置计时器时限
    static void TimingRun(bool isRun, NetData netData, bool isCleanTimeLimit = false)
    {
        netData.netDataMonitor.isTiming = isRun;
        // Every call restarts the measured interval from the cached frame time.
        netData.netDataMonitor.monitorStartTime = nowTiming;
        if (isCleanTimeLimit)
        {
            netData.CleanReceiveTimeLimit();
        }
    }

    /// <summary>
    /// 网络计时器，用于监视超时
    /// </summary>
    static void NetTimingFunction(NetData netData)
    {
        // Fires when the time since monitorStartTime exceeds the current limit, and only while the
        // timer is running.
        if (netData != null && netData.netDataMonitor.isTiming
            && Time.realtimeSinceStartup - netData.netDataMonitor.monitorStartTime > netData.GetReceiveTimeLimit())
        {
            TimingOut(netData);
        }
    }

    /// <summary>
    /// 是否调用消息队列内的数据处理流程
    /// </summary>
    public static void CallFunction(NetData netData)
    {
        if (netData == null || netData.netState == NetStatus.STOP)
        {
            return;
        }
        //如果要发送的消息队列大于0时增加发送操作
        if (netData.callPacketList.Count > 0)
        {
            // With packets waiting and no client, a connect starts and the send waits for a later
            // frame. While connecting, sending also waits.
            if (netData.tcpClient == null || netData.tcpClient.Client == null)
            {
                ConnectStart(null, netData);
                return;
            }

            if (!netData.tcpClient.Client.Connected)
            {
                return;
            }

            // Nothing is sent while the timer runs, which covers a connect in progress and an
            // unanswered short-client exchange. At most one packet goes out per frame.
            if (!netData.netDataMonitor.isTiming)
            {
                if (netData.lastCallPacket == null && netData.isShortClient)
                {
                    NetPacket netPacket = netData.callPacketList[0];
                    netData.callPacketList.RemoveAt(0);
                    // Short-client packets move to sendPacketList so that their reply can be
                    // matched by mid and aid.
                    netData.sendPacketList.Add(netPacket);
                    if (netPacket != null)
                    {
                        SendStart(netPacket, netData);
                    }
                }
                else if (!netData.isShortClient)
                {
                    // The long connection sends from the queue head without waiting for replies.
                    SendStart(netData.callPacketList[0], netData);
                    netData.callPacketList.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// 服务器回调方法
    /// </summary>
    /// <param name="mid"></param>
    /// <param name="aid"></param>
    /// <param name="msg"></param>
    static void ServerCallBack(NetData netData, int mid, int aid, string msg)
    {
        // Runs from the receive callback. A short-client reply goes to the first sent packet with
        // the same mid and aid, and a reply with no match is dropped. On the long connection, each
        // message is wrapped in a new NetChatPacket whatever its mid and aid.
        NetPacket serverPacket = null;
        if (netData.isShortClient)
        {
            //查找发送出去的需要延时回调的消息队列
            foreach (NetPacket netPacket in netData.sendPacketList)
            {
                if (netPacket.mid == mid && netPacket.aid == aid)
                {
                    serverPacket = netPacket;
                    netPacket.SetCallBackInfo(msg);
                    netData.sendPacketList.Remove(serverPacket);
                    break;
                }
            }
        }
        else
        {
            //根据不同协议添加不同的回调信息
            serverPacket = new NetChatPacket();
            serverPacket.SetCallBackInfo(msg);
        }

        if (serverPacket != null)
        {
            // The lock is needed because CallBackFunction removes entries on the main thread.
            lock (netData.backPacketList)
            {
                netData.backPacketList.Add(serverPacket);
            }
        }
    }

    /// <summary>
    /// 消息回调方法
    /// </summary>
    public static void CallBackFunction(NetData netData)
    {
        if (netData != null && netData.backPacketList.Count > 0)
        {
            NetPacket netPacket;
            lock (netData.backPacketList)
            {
                netPacket = netData.backPacketList[0];
                netData.backPacketList.RemoveAt(0);
            }
            // Only one callback runs per frame, and it runs outside the lock.
            netPacket.CallBack();
        }
    }

    /// <summary>
    /// 连接出错回调方法
    /// </summary>
    public static void CallBackError(NetData netData)
    {
        if (netData != null && netData.errorAction != null)
        {
            // The error action runs once on the main thread and is then cleared.
            netData.errorAction();
            netData.errorAction = null;
        }
    }

    
    /// <summary>
    /// 这个方法在退出游戏时发生
    /// 关闭主链接（这个方法必须执行，因为不知道游戏在什么时候会退出）
    /// </summary>
    void OnApplicationQuit()
    {
        // Only the main connection is closed here.
        if(netData != null && netData.tcpClient != null)
        {
            //关闭主链接
            netData.tcpClient.Close();
        }
    }

    /// <summary>
    /// 网络交互加密方法（异或 NET_ENCRYPT_VALUE）
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    private static byte[] NetEncryptOrDecrypt(byte[] bytes)
    {
        // XORs each byte with the constant into a new array. Doing it twice gives back the input,
        // so one method both encodes and decodes, and the length stays the same.
        byte[] newBytes = new byte[bytes.Length];
        for (int i = 0; i < bytes.Length; i++)
        {
            newBytes[i] = (byte)(bytes[i] ^ NET_ENCRYPT_VALUE);
        }
        return newBytes;
    }
    #endregion
}
