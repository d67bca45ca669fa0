/*
 * Channel that keeps the base behaviour for every SDK call, so each still reaches the Java bridge;
 * it only supplies its own login path, a fixed login sign and a channel id.
 */
using UnityEngine;

public class PlatformMelvofen : PlatformAbstract
{
	public override string GetLoginURL () //获取验证登录URL
	{
		return "/api/login_melvofen";
	}

	public override string GetLoginSign () //获取登录签名
	{
		return "TODO";
	}

	public override void InitChannel() //初始化请求参数(gate_sever渠道ID和版本号)
	{
		// The channel id depends on whether the game runs on iOS or elsewhere.
		if(Application.platform == RuntimePlatform.IPhonePlayer) //ios
		{
			NetInfo.SetChannelId("ios_tw_ttdbl");
		}
		else
		{
			NetInfo.SetChannelId("android_gp2_ttdbl");
		}
	}

	public override void InitSDK (string infoStr)
	{
		base.InitSDK(infoStr);
	}
	
	public override void Login ()
	{
		base.Login();
	}
	
	public override void Logout ()
	{
		base.Logout();
	}
	
	public override void ReportInfo ()
	{
		base.ReportInfo();
	}
	
	public override void GetProductInfo ()
	{
		base.GetProductInfo();
	}
	
	public override void BuyProduct (string infoStr)
	{
		base.BuyProduct(infoStr);
	}
	
	public override void ShowPayWeb (string infoStr)
	{
		base.ShowPayWeb(infoStr);
	}
	
	public override void SetRoleInfo (string infoStr)
	{
		base.SetRoleInfo(infoStr);
	}
}
