/*
 * Front end for the platform SDK. Awake stores the instance and, outside the macOS editor, adds
 * the channel component chosen by Config.sdk to this object, sets its channel and initialises the
 * SDK; the static methods then forward to that component. When a login is reported, LoginSuccess
 * stores the user data and GetServerInfo posts it to the gate server, handing the server list to
 * LoginPlane. The public instance methods pass native replies on to GlobalMain.
 */
using UnityEngine;
using System.Collections;

public class SdkManager : MonoBehaviour
{
	public static SdkManager self;

	static bool isLogined;

	public static PlatformAbstract platformScript;

	void Awake ()
	{
		self = this;
		Init();
	}

	public static void Init ()//初始化SDK
	{
		DebugText.Log("Init SDK");
		// In the editor no channel component is added; Login takes its own editor path instead.
		if(Application.platform != RuntimePlatform.OSXEditor)//非编辑器模式
		{
			switch(Config.sdk)
			{
			case SdkPlatform.MELVOFEN:
				platformScript = self.gameObject.AddComponent<PlatformMelvofen>();
				break;
			case SdkPlatform.ANYSDK://AnySDK
				platformScript = self.gameObject.AddComponent<PlatformAnySdk>();
				break;
			default:break;
			}

			platformScript.InitChannel();

			MiniJSON2.JSON json = new MiniJSON2.JSON();
			json["Info"] = new string[2]{"YOUR_APP_KEY","YOUR_APP_SECRET"};
			platformScript.InitSDK(json.serialized);
		}
	}

	public static void InitReview(bool isReview)//初始化审核状态
	{
		platformScript.InitReview(isReview);
	}

	public static void Login () //SDK用户登陆
	{
		// The editor uses the device id as the user id and skips the SDK.
		if(Application.platform == RuntimePlatform.OSXEditor)//编辑器模式
		{
			NetInfo.SetUserId(SystemInfo.deviceUniqueIdentifier);
			LoadingPlane.StartLoading(StartupStatus.GET_SERVER_STATUS);
			return;
		}
		platformScript.Login();
	}

	public static void Logout () //SDK用户退出登录
	{
		// The flag is cleared before LoginPlane.LogoutSuccess, so its label refresh sees the
		// logged-out state.
		isLogined = false;//账号切换保存状态为退出登录
		platformScript.Logout();
		LoginPlane.LogoutSuccess();
	}

	public static void ReportInfo () //上报角色信息
	{
		platformScript.ReportInfo();
	}

	public static void GetProductInfo () //获取商品信息
	{
		platformScript.GetProductInfo();
	}

	public static void BuyProduct (string infoStr) //购买商品
	{
		platformScript.BuyProduct(infoStr);
	}
	
	public static void ShowPayWeb (string infoStr) //显示充值系统
	{
		platformScript.ShowPayWeb(infoStr);
	}

	public static void SetRoleInfo (int uid,int lv) //将角色信息发送给SDK
	{
		MiniJSON2.JSON json = new MiniJSON2.JSON();
		// Info order is server id, role uid, client version, level; a server must already be
		// selected.
		json["Info"] = new string[4]{StartUp.GetSelectServerInfo().serverId.ToString(),uid.ToString(),NetInfo.Client_version,lv.ToString()};
		platformScript.SetRoleInfo(json.serialized);
	}

	public static void ConnectChat(string chanName,string loginSign,string joinSign,string chanTimestamp,string chanNonce) //加入聊天频道
	{
		MiniJSON2.JSON json = new MiniJSON2.JSON();
		json["Info"] = new string[5]{chanName,loginSign,joinSign,chanTimestamp,chanNonce};
		platformScript.ConnectChat(json.serialized);
	}

	public static void CloseChat(string chanName) //退出聊天频道
	{
		platformScript.CloseChat(chanName);
	}

	public void ReceiveChat (string infoStr) //sdk返回聊天信息
	{
		GlobalMain.ReceiveChat(infoStr);
	}

	public void LoginSuccess (string infoStr) //SDK登陆成功的返回信息
	{
		DebugText.Log("SdkInfo received");
		isLogined = true;

		MiniJSON2.JSON json = new MiniJSON2.JSON();
		json.serialized = infoStr;
		// Info is read by position: user id, sid, then the guest flag.
		string[] list = json.ToArray<string>("Info");

		NetInfo.SetUserId(list[0]); //uin
		NetInfo.SetSid(list[1]);
		NetInfo.SetIsGuest(list[2]);
		self.StartCoroutine(GetServerInfo());//向gate获取服务器信息
	}

	static IEnumerator GetServerInfo () //向gate获取服务器信息
	{
		LoginPlane.SetWaitPlane(true);
		WWWForm form = new WWWForm();
		form.AddField("channel",NetInfo.Channel_id);
		form.AddField("version",NetInfo.Client_version);
		form.AddField("uid",NetInfo.User_id);
		// Sid and guest are sent only when not empty; the sign and URL come from the channel
		// component.
		if(NetInfo.Sid != string.Empty)
		{
			form.AddField("sid",NetInfo.Sid);
		}
		if(NetInfo.IsGuest != string.Empty)
		{
			form.AddField("guest",NetInfo.IsGuest);
		}
		form.AddField("sign",platformScript.GetLoginSign());
		WWW www = new WWW(Config.GATE_SERVER+platformScript.GetLoginURL(),form);
		// The request is waited on with a 5 second limit passed to StartUp.WaitWww.
		yield return self.StartCoroutine(StartUp.WaitWww(www,5f));
		if(!www.isDone || www.error != null || string.IsNullOrEmpty(www.text))
		{
			if(www.error != null)
			{
				DebugText.Log(www.error);
				// After an error the gate is asked again when the error box is confirmed; the wait
				// panel is hidden meanwhile.
				LoginPlane.SetWaitPlane(false);
				BoxPlane.OpenInfoPlane("GetServerInfo Error", ()=>self.StartCoroutine(GetServerInfo()));
			}
			else
			{
				// A gate that did not answer in time, or answered with no text, is asked again at once.
				self.StartCoroutine(GetServerInfo()); // 重连
			}
			www.Dispose();
		}
		else
		{
			// LoginPlane builds its server lists from the response before the wait panel is
			// hidden.
			DebugText.Log(www.text);
			LoginPlane.LoginSuccess(www.text);
			LoginPlane.SetWaitPlane(false);
		}
	}

	/// <summary>
	/// Set only by LoginSuccess and cleared by Logout; being static and unsaved, it starts false on
	/// each launch.
	/// </summary>
	public static bool IsLogined () //是否登录(退出登录，重新启动游戏会重置该值)
	{
		return isLogined;
	}

	//Plugin callbacks
	public void SetRoleInfo_CallBack (string infoStr)
	{
		GlobalMain.SetRoleInfo_CallBack(infoStr);
	}

	public void GetProductsInfo_CallBack (string infoStr)
	{
		GlobalMain.GetProductsInfo_CallBack(infoStr);
	}

	public void BuyProductsSuccess_CallBack ()
	{
		GlobalMain.BuyProductsSuccess_CallBack();
	}
	
	public void BuyProductsFail_CallBack ()
	{
		GlobalMain.BuyProductsFail_CallBack();
	}
}
