/// <summary>
/// 聊天消息包：长连接收到的每条消息交给GlobalMain.ReceiveChat
/// </summary>
public class NetChatPacket : NetPacket
{
	/// <summary>
	/// Ignores any callback given to the packet and always passes the received text to Lua's
	/// ReceiveChat.
	/// </summary>
	public override void CallBack()
	{
		GlobalMain.ReceiveChat(callBackInfo);
	}
}
