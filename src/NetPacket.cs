/*
 * One request and its reply: the sender fills mid, aid and json, SetCallBackInfo stores the reply
 * text, and CallBack later hands it to the optional callback; subclasses such as the chat packet
 * override CallBack.
 */
using System;

/// <summary>
/// 网络消息包：模块号mid、操作号aid、JSON内容，收到回复后由CallBack执行回调
/// </summary>
public class NetPacket
{
	public int mid;
	public int aid;
	public string json;
	protected string callBackInfo;
	private Action<string> callBackAction;

	public NetPacket()
	{
	}

	public NetPacket(int _mid, int _aid, string _json, Action<string> _callBackAction)
	{
		mid = _mid;
		aid = _aid;
		json = _json;
		callBackAction = _callBackAction;
	}

	public void SetCallBackInfo(string info)
	{
		callBackInfo = info;
	}

	public virtual void CallBack()
	{
		if (callBackAction != null)
		{
			callBackAction(callBackInfo);
		}
	}
}
