/*
 * Channel whose SDK calls do nothing on the game side, except chat, which falls through to the
 * base class and so still reaches the Java bridge.
 */
using UnityEngine;

public class PlatformAnySdk : PlatformAbstract
{
	public override string GetLoginURL () //获取验证登录URL
	{
		return "/api/load_server_list";
	}

	public override string GetLoginSign () //获取登录签名
	{
		// SHA-1 of user id, channel id, gate sign and client version, joined with underscores.
		return ToolText.SHA1Encrypt(NetInfo.User_id+"_"+NetInfo.Channel_id+"_"+NetInfo.GateSign+"_"+NetInfo.Client_version);
	}

	public override void InitChannel() //初始化请求参数(gate_sever渠道ID和版本号)
	{

	}
	
	public override void InitSDK (string infoStr)
	{
	}
	
	public override void Login ()
	{
	}
	
	public override void Logout ()
	{
	}
	
	public override void ReportInfo ()
	{
	}
	
	public override void GetProductInfo ()
	{
	}
	
	public override void BuyProduct (string infoStr)
	{
	}
	
	public override void ShowPayWeb(string infoStr)
	{
	}
	
	public override void SetRoleInfo (string infoStr)
	{
	}

	void UserExternalCall (string msg)
	{
	}
	
	void IAPExternalCall (string msg)
	{
	}
}
