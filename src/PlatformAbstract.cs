/*
 * Base bridge from the game to a native Android SDK. Each SDK operation is a virtual method that
 * by default passes a numeric interface id and a string payload to the static Java method
 * SdkEnterFun on the current activity, and channel subclasses override them. On iPhone that
 * forwarding returns without doing anything. The login URL and sign default to empty strings.
 */
using UnityEngine;

public class PlatformAbstract : MonoBehaviour
{
	static AndroidJavaObject _unityActivity;

	static AndroidJavaObject unityActivity
	{
		get
		{
			// The activity is looked up once through UnityPlayer.currentActivity and cached for
			// later calls.
			if (_unityActivity == null)
			{
				AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				_unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			}
			return _unityActivity;
		}
	}

	/**************************************SDK接入接口返回**************************************/
	public virtual string GetLoginSign () //获取登录签名
	{
		return string.Empty;
	}

	public virtual string GetLoginURL () //获取验证登录URL
	{
		return string.Empty;
	}

	public virtual void InitChannel() //初始化请求参数(gate_sever渠道ID和版本号)
	{

	}

	/// <summary>
	/// The review flag is ignored unless a subclass overrides this.
	/// </summary>
	public virtual void InitReview(bool _isReview)
	{

	}

	public virtual void InitSDK (string infoStr) //初始化SDK
	{
		SdkEnterFun(1,infoStr);
	}

	public virtual void Login () //SDK-登陆
	{
		SdkEnterFun(2,string.Empty);
	}

	public virtual void Logout () //SDK-退出登录
	{
		SdkEnterFun(3,string.Empty);
	}

	public virtual void ReportInfo () //上报角色信息
	{
		SdkEnterFun(4,string.Empty);
	}

	public virtual void GetProductInfo () //获取商品信息
	{
		SdkEnterFun(5,string.Empty);
	}

	public virtual void BuyProduct (string infoStr) //购买商品
	{
		SdkEnterFun(6,infoStr);
	}

	public virtual void ShowPayWeb (string infoStr) //显示充值系统
	{
		SdkEnterFun(7,infoStr);
	}
	
	public virtual void SetRoleInfo (string infoStr) //将角色信息发送给SDK
	{
		SdkEnterFun(8,infoStr);
	}

	public virtual void ConnectChat(string infoStr) //加入聊天频道
	{
		SdkEnterFun(9,infoStr);
	}

	public virtual void CloseChat(string infoStr) //退出聊天频道
	{
		SdkEnterFun(10,infoStr);
	}

	void SdkEnterFun (int interfaceId,string info)
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return;
		}
		unityActivity.CallStatic("SdkEnterFun", interfaceId,info);
	}
}
