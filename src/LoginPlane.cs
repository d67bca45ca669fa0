/*
 * Builds and runs the login screen. ShowPlane starts a coroutine that loads the text config and
 * the screen's asset bundle, instantiates the screen, wires its buttons and fills its labels.
 * Every button goes through ClickEvent, which starts a login first when none is active. When the
 * gate answers, LoginSuccess parses its JSON and fills the all-server list before the player's
 * own-server list, reusing entry objects across refreshes. The static self lets SdkManager and
 * other classes reach the single instance, and DestroySelf unloads both bundles and tears the
 * screen down.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class LoginPlane : MonoBehaviour
{
	const string LOGIN_PLANE_PATH = "LoginPlane/LoginPlane";

	public static LoginPlane self;

	GameObject planeObj;
	GameObject serverInfoObj;
	GameObject serverBtnObj;
	GameObject playServerPrefabObj;
	GameObject allServerPrefabObj;

	GameObject waitPlaneObj;

	Text loginText;//登录按钮里的字
	Text serverText;//切服按钮里的字
	List<ServerInfo> serverInfoList;

	/// <summary>
	/// Hiding moves the list 1000 units to the right, and showing brings it back to x 0.
	/// </summary>
	readonly Vector3 SERVER_INFO_INIT_POS = new Vector3 (1000, -80f, 0);//切服列表初始位置
	readonly Vector3 SERVER_INFO_SHOW_POS = new Vector3 (0, -80f, 0);//切服列表最终位置

	List<GameObject> allServerObjList = new List<GameObject>();
	List<GameObject> playServerObjList = new List<GameObject>();

	/// <summary>
	/// Stays 1 unless the screen is narrower than the reference aspect ratio; InitPlane multiplies
	/// title particle sizes by it.
	/// </summary>
	static float newScreenValue = 1f;//根据屏幕适配放大的值
	void Awake ()
	{
		self = this;
		InitScreenValue();//初始化屏幕适配调整值
	}

	// Update is called once per frame
	void Update ()
	{
		if(Input.GetKeyDown (KeyCode.Escape))
		{
			BoxPlane.OpenSelectPlane(TextManager.GetText(15),Application.Quit);
		}
	}

	/// <summary>
	/// Example: a 1280x720 reference gives 1.78 and a 4:3 screen gives 1.33, so newScreenValue
	/// becomes 1.33/1.78 = 0.75; wider screens leave it at 1. A Canvas-tagged object with a
	/// CanvasScaler must exist when Awake runs.
	/// </summary>
	static void InitScreenValue ()//初始化屏幕适配调整值
	{
		CanvasScaler canvasScaler = GameObject.FindGameObjectWithTag("Canvas").GetComponent<CanvasScaler>();
		float baseScreenValue = canvasScaler.referenceResolution.x/canvasScaler.referenceResolution.y;//设计的标准分辨率
		float realScreenValue = (float)Screen.width/Screen.height;//现在的分辨率
		if(baseScreenValue > realScreenValue)//缩小而变大的情况
		{
			newScreenValue = realScreenValue/baseScreenValue;
		}
	}

	public static void ShowPlane ()
	{
		self.StartCoroutine(self.InitPlane());
	}

	/// <summary>
	/// Runs the action only while the SDK reports a login, otherwise starts one. In the macOS
	/// editor the action never runs; SdkManager.Login there sets a user id and goes straight to
	/// loading.
	/// </summary>
	void ClickEvent (System.Action action)//点击事件判断
	{
		if(Application.platform == RuntimePlatform.OSXEditor)//编辑器模式
		{
			SdkManager.Login();
			return;
		}

		if(SdkManager.IsLogined())//已登录
		{
			action();
		}
		else
		{
			SdkManager.Login();
		}
	}

	void StartEvent ()
	{
		// With no server selected, the start button opens the server list instead.
		ServerInfo serverInfo = StartUp.GetSelectServerInfo();
		if(serverInfo == null)//没有选择服务器信息
		{
			SelectServer();//切服
		}
		else//有选择服务器信息
		{
			// An empty player name means there is no character on this server yet, so the button
			// bar is hidden and character creation opens.
			if(serverInfo.playerName == string.Empty)//新服
			{
				serverBtnObj.SetActive(false);
				LoadingPlane.PlayLoginSou();
				FoundPlane.InitPlane();//创角界面
			}
			else
			{
				LoadingPlane.StartLoading(StartupStatus.GET_SERVER_STATUS);//获取gameserver信息，开始进入游戏
			}
		}
	}

	void ClickStart ()
	{
		ClickEvent(StartEvent);
	}

	void BgEvent ()
	{
		// Shown sits at x 0 and hidden at x 1000, so the 500 test hides the list only when it is
		// shown.
		if(serverInfoObj.transform.localPosition.x < 500f)//隐藏服务器列表
		{
			SetServerList(false);
		}
	}

	void ClickBG ()
	{
		ClickEvent(BgEvent);
	}

	void Logout ()
	{
		BoxPlane.OpenSelectPlane(TextManager.GetText(14),SdkManager.Logout);
	}

	void ClickLogin ()
	{
		ClickEvent(Logout);
	}

	void SelectServer ()
	{
		SetServerList(true);
	}

	void ClickServer ()
	{
		ClickEvent(SelectServer);
	}

	IEnumerator InitPlane ()
	{
		// TextManager must be initialised from this bundle before any GetText call below or in a
		// button handler.
		yield return StartCoroutine(AssetBundleManager.DownloadAssetBundle("Config",AssetBundleManager.AddAssetBundle)); //加载文本数据
		TextManager.Init();

		yield return StartCoroutine(AssetBundleManager.DownloadAssetBundle(LOGIN_PLANE_PATH,AssetBundleManager.AddAssetBundle));//加载工程文件

		(planeObj = Instantiate(AssetBundleManager.GetAssetBundle(LOGIN_PLANE_PATH).mainAsset) as GameObject).transform.SetParent(transform);//初始设置界面
		planeObj.transform.localScale = Vector3.one;
		planeObj.transform.localPosition = new Vector3 (0,0,500);//初始化位置

		StartUp.DestroyBG();

		RectTransform rectTra = planeObj.GetComponent<RectTransform>();
		rectTra.offsetMax = rectTra.offsetMin = Vector2.zero;
		rectTra.SetAsLastSibling();

		planeObj.transform.FindChild("btn_BG").GetComponent<Button>().onClick.AddListener(ClickBG);
		planeObj.transform.FindChild("tra_ServerBtn/btn_Login").GetComponent<Button>().onClick.AddListener(ClickLogin);
		planeObj.transform.FindChild("tra_ServerBtn/btn_Server").GetComponent<Button>().onClick.AddListener(ClickServer);
		planeObj.transform.FindChild("tra_ServerBtn/btn_StartGame").GetComponent<Button>().onClick.AddListener(ClickStart);

		Transform titleTra = planeObj.transform.FindChild("tex_Title");
		foreach(Transform child in titleTra)//调整特效适配屏幕
		{
			if(child.particleSystem != null)
			{
				child.particleSystem.startSize *= newScreenValue;
			}
		}

		AudioSource titleSou = planeObj.transform.FindChild("sou_Title").audio;
		titleSou.volume = ToolText.GetSoundVolume();

		AudioSource bgmSou = planeObj.transform.FindChild("sou_LoginBGM").audio;
		bgmSou.volume = ToolText.GetMusicVolume();

		// The wait panel is moved from under the screen to this object, so SetWaitPlane can raise
		// it over everything and DestroySelf destroys it on its own.
		waitPlaneObj = planeObj.transform.FindChild("WaitPlane").gameObject;
		waitPlaneObj.transform.SetParent(transform);

		serverBtnObj = planeObj.transform.FindChild("tra_ServerBtn").gameObject;
		loginText = serverBtnObj.transform.FindChild("btn_Login/text_Info").GetComponent<Text>();
		serverText = serverBtnObj.transform.FindChild("btn_Server/text_Info").GetComponent<Text>();
		serverBtnObj.transform.FindChild("text_Version").GetComponent<Text>().text = "v"+NetInfo.Client_version;

		serverInfoObj = planeObj.transform.FindChild("tex_ServerInfoBG").gameObject;
		// The list starts hidden; the entry already inside each list becomes that list's first
		// entry in InitServerList.
		serverInfoObj.transform.localPosition = SERVER_INFO_INIT_POS;
		playServerPrefabObj = serverInfoObj.transform.FindChild("PlayServerList/Content/ServerList").gameObject;
		allServerPrefabObj = serverInfoObj.transform.FindChild("AllServerList/Content/ServerList").gameObject;

		UpdateTextInfo();//更新UI信息
		StartUp.SetStartupStatus(StartupStatus.GET_REVIEW);
		yield return new WaitForSeconds(1.2f);

		titleSou.Play();//播放音乐
		yield return new WaitForSeconds(0.2f);
		titleTra.gameObject.SetActive(true);
	
		if(Application.internetReachability == NetworkReachability.NotReachable)//没网
		{
			BoxPlane.OpenInfoPlane(TextManager.GetText(16), null);
		}
	}

	void SetServerList (bool isShow)
	{
		serverBtnObj.SetActive(!isShow);

		Vector3 initPos = isShow ? SERVER_INFO_SHOW_POS : SERVER_INFO_INIT_POS;
		serverInfoObj.transform.localPosition = initPos;
	}

	void InitServerObj(GameObject serverObj,ServerInfo serverInfo)
	{
		Animator stateAnimator = serverObj.transform.FindChild("tex_State").GetComponent<Animator>();//初始化服务器状态
		if(serverInfo.state == ServerState.NOMAL)//正常状态
		{
			stateAnimator.gameObject.SetActive(false);
		}
		else//拥挤或新服状态
		{
			string stateTriggerStr = string.Empty;
			stateAnimator.gameObject.SetActive(true);
			switch(serverInfo.state)
			{
			case ServerState.HOT:
				stateTriggerStr = "StateHot";
				break;
			case ServerState.NEW:
				stateTriggerStr = "StateNew";
				break;
			default:
				break;
			}
			stateAnimator.Play(stateTriggerStr);
		}

		serverObj.transform.FindChild("text_ServerName").GetComponent<Text>().text = serverInfo.serverName;//服务器名称
		// A reused entry drops the listener of the earlier refresh, so a click selects only this server.
		serverObj.GetComponent<Button>().onClick.RemoveAllListeners();
		serverObj.GetComponent<Button>().onClick.AddListener(()=>{//添加服务器UI点击事件
			self.serverText.text = serverInfo.serverName;
			StartUp.SetSelectServerInfo(serverInfo);
			SetServerList(false);
			});

		Transform roleInfoTra = serverObj.transform.FindChild("text_RoleInfo");//角色信息
		if(roleInfoTra != null)
		{
			roleInfoTra.GetComponent<Text>().text = serverInfo.playerName;
		}
	}

	/// <summary>
	/// The flat array holds one record per fieldsPerRecord strings. The all-server list uses 3 (id,
	/// name, state); the player list uses 2 (id, player name).
	/// </summary>
	void InitServerList(GameObject prefabObj,string[] listInfoStrArr,bool isAllServer)
	{
		// Example for the all-server list {"3","S1","1","7","S2","0"}: records close at i 3 and i
		// 6; at i 3 the id is [0], the name [1] and the state [2]. A trailing partial record is
		// ignored.
		int fieldsPerRecord = isAllServer ? 3 : 2;
		int j = 1;
		for(int i=1;i<=listInfoStrArr.Length; i++)
		{
			if(i % fieldsPerRecord == 0)
			{
				GameObject serverObj = null;
				List<GameObject> serverObjList = isAllServer ? allServerObjList : playServerObjList;
				if(serverObjList.Count >= j)
				{
					serverObj = serverObjList[j-1];
				}
				else
				{
					// The first record uses the prefab object itself; later ones clone it under
					// the same parent.
					if(j > 1)
					{
						serverObj = Instantiate(prefabObj) as GameObject;
						serverObj.transform.SetParent(prefabObj.transform.parent);
						serverObj.transform.localPosition = Vector3.zero;
					}
					else
					{
						serverObj = prefabObj;
					}
					serverObjList.Add(serverObj);
				}
				serverObj.transform.localScale = Vector3.one;
				serverObj.SetActive(true);
				// A non-numeric id throws out of this method and leaves later records unprocessed.
				int serverId = int.Parse(listInfoStrArr[i - fieldsPerRecord]);
				serverObj.name = "ServerList"+serverId;
				ServerInfo serverInfo = null;
				if(isAllServer)//如果是所有服务器
				{
					serverInfo = new ServerInfo();
					serverInfo.SetServerInfo(serverId,listInfoStrArr[i - 2],(ServerState)(int.Parse(listInfoStrArr[i - 1])));
					serverInfoList.Add(serverInfo);
				}
				else//如果是玩家存在的服务器
				{
					// A player record only attaches a name to a server added by the all-server
					// call, so that call must run first.
					for(int k = 0; k < serverInfoList.Count; k++)
					{
						if(serverInfoList[k].serverId == serverId)
						{
							serverInfoList[k].SetPlayerName(listInfoStrArr[i-1]);
							serverInfo = serverInfoList[k];
							break;
						}
					}
				}
				// An unmatched id logs an error, leaves the entry's earlier label and click
				// handler, and still advances j.
				if(serverInfo == null)//没有匹配到服务器信息
				{
					DebugText.Log("No Server Id",DebugLevel.ERROR);
				}else
				{
					// The all-server call selects its first server; the player call runs second,
					// so its first record, when matched, overrides that choice.
					if(j == 1)//第一个即玩家最新登录的服务器信息
					{
						StartUp.SetSelectServerInfo(serverInfo);
					}
					InitServerObj(serverObj,serverInfo);
				}
				j++;
			}
		}
	}

	void UpdateTextInfo()
	{
		// When logged in, the server label changes only if a server is selected; otherwise it
		// keeps its text.
		if(SdkManager.IsLogined())//登录了
		{
			loginText.text = TextManager.GetText(11);
			ServerInfo serverInfo = StartUp.GetSelectServerInfo();
			if(serverInfo != null)
			{
				self.serverText.text = serverInfo.serverName;//上次登录服务器
			}
		}
		else//退出登录
		{
			loginText.text = TextManager.GetText(10);
			serverText.text = TextManager.GetText(12);//点击选择服务器
		}
	}

	public static void LoginSuccess (string serverListStr)
	{
		// A fresh list on each login drops servers from an earlier one; InitPlane must have found
		// the list entries before this runs.
		self.serverInfoList = new List<ServerInfo>();
		MiniJSON2.JSON json = new MiniJSON2.JSON();
		json.serialized = serverListStr;
		string[] allServerListStr = json.ToArray<string>("Zlist");
		string[] playServerListStr = json.ToArray<string>("Plist");
		self.InitServerList(self.allServerPrefabObj, allServerListStr, true);
		self.InitServerList(self.playServerPrefabObj, playServerListStr, false);
		self.UpdateTextInfo();
	}

	void DisableServerList()
	{
		foreach(GameObject serverObj in allServerObjList)
		{
			serverObj.SetActive(false);
		}
		foreach(GameObject serverObj in playServerObjList)
		{
			serverObj.SetActive(false);
		}
	}

	public static void LogoutSuccess ()
	{
		self.UpdateTextInfo();
		self.DisableServerList();
	}

	public static void SetWaitPlane (bool isShow)
	{
		// Returns quietly when the login screen no longer exists, for example after DestroySelf.
		if(self == null)
		{
			return;
		}
		if(isShow)
		{
			self.waitPlaneObj.transform.SetAsLastSibling();
		}
		self.waitPlaneObj.SetActive(isShow);
	}

	public static void DestroySelf ()
	{
		// Both bundles loaded in InitPlane are unloaded; Destroy(self) removes only this
		// component, not the GameObject.
		AssetBundleManager.UnloadAsset("Config");
		AssetBundleManager.UnloadAsset(LOGIN_PLANE_PATH);
		if(self.planeObj != null)
		{
			Destroy(self.planeObj);
			Destroy(self.waitPlaneObj);
			Destroy(self.serverInfoObj);
			Destroy(self.serverBtnObj);
		}
		Destroy(self);
	}
}
