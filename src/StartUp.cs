/*
 * Runs the game's startup as a state machine. SetStartupStatus stores a StartupStatus on the
 * single live instance, and each frame Update moves a requested state to its in-progress variant
 * and starts the matching step. Steps chain by setting the next status, some from outside callers:
 * the review check, the gate server info, a comparison of local asset MD5s with a CDN config, the
 * download of mismatched bundles, adding LuaManager, then UI and game display. Asset files live
 * under Application.persistentDataPath, and the accepted client version is kept in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON2;
using System.IO;

public class StartUp : MonoBehaviour
{
	/// <summary>
	/// Values of the "Result" field from /api/get_server; any other value falls through the switch
	/// and does nothing.
	/// </summary>
	private enum ServerStatus
	{
		SUCCEED = 0,
		SERVER_NOTICE = 1,
        NAME_EXIST = 10

	}

	private const float GET_SERVER_STATUS_TIME_LIMIT = 5f;
	private const float CHECK_CONFIG_TIME_LIMIT = 5f;

	private static StartUp self;
	private const string VERSION_KEY = "Version";
	/// <summary>
	/// Top-level entries under persistentDataPath that DeleteAssetFile removes;
	/// DeleteLastVersionFile checks each one both as a file and as a directory.
	/// </summary>
	private static string[] assetFolderArr = new string[]{
		"Atlas", "Audio", "BGM", "Config.unity3d", "Effect",
		"ExpressionSkeletonData", "LoginPlane", "LS.unity3d", "ModelEffect10", "ModelEffect99",
		"ModelFace", "ModelHair", "ModelHead", "ModelRole", "ModelScene",
		"ModelWeapon", "ModelWing", "Monster", "Plane", "RoleSkeletonData",
		"SkillEffect"
	};
	/// <summary>
	/// Failed check_review attempts allowed before GetReviewIE switches to GET_NOTICE;
	/// GetNoticeInfoIE resets the count.
	/// </summary>
	private const int REQUEST_GATE_LIMIT = 5;
	//当前状态
	public StartupStatus _status;
	private StartupStatus status
	{
		get{ return _status; }
	}

	//临时资源文件Url
	private static string assetsServerUrl;
	//当前资源文件版本
	private static string assetsVersion;
	//保存选择服务器的信息
	private static ServerInfo selectServerInfo;
	private static string updateURL;

	//平台名称
	private string platformName;
	//需要下载的资源文件
	private List<DownloadInfo> downloadInfoList = new List<DownloadInfo>();
	//GlobalManager资源物体
	public GameObject globalManagerObj;
	private int requestGateCount;

	private void Awake()
	{
		// self is the instance every static method here works through. If no SdkManager exists
		// yet, the global manager prefab is created. Otherwise its LuaManager and GlobalMain are
		// removed, and AddLuaScript later adds a new LuaManager to that same object.
		self = this;
		DontDestroyOnLoad (this);
		if(SdkManager.self == null)
		{
			Instantiate (globalManagerObj);
		}
		else
		{
			LuaManager  luaManager = SdkManager.self.gameObject.GetComponent<LuaManager>();
			if(luaManager != null)
			{
				Destroy(luaManager);
				Destroy(SdkManager.self.gameObject.GetComponent<GlobalMain>());
			}
		}
	}

	private void Start()
	{
		// The saved version falls back to Config.APP_VERSION when none was stored;
		// ClearLastVersionData may then replace it.
		NetInfo.Client_version = PlayerPrefs.GetString (VERSION_KEY, Config.APP_VERSION);
		ClearLastVersionData ();
		// In the macOS editor the login plane is skipped and login starts at once.
		if (Application.platform == RuntimePlatform.OSXEditor) {
			SdkManager.Login ();
			DestroyBG ();
		} else {
			//常亮
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			LoginPlane.ShowPlane ();
		}
	}

	public static void SetStartupStatus(StartupStatus newStatus)
	{
		// Calls made before Awake sets self are ignored.
		if (self != null) {
			self._status = newStatus;
			LoadingPlane.SetLoadingStatus (self.status);
		}
	}

	private void Update()
	{
		//获取审核状态
		if( status == StartupStatus.GET_REVIEW )
		{
			// Each branch first switches to the _ING state so its step starts only once; the step
			// itself later requests the next state.
			SetStartupStatus (StartupStatus.GET_REVIEW_ING);
			StartCoroutine( GetReviewIE() );
		}
		//获取服务器信息
		else if( status == StartupStatus.GET_SERVER_STATUS )
		{
			SetStartupStatus(StartupStatus.GET_SERVER_STATUS_ING);
			StartCoroutine( GetServerStatusIE() );
		}
		//检查游戏更新资源与本地资源是否相同
		else if( status == StartupStatus.CHECK_ASSETS_UPDATE )
		{
			SetStartupStatus(StartupStatus.CHECK_ASSETS_UPDATE_ING);
			StartCoroutine( CheckAssetsUpdate() );
		}
		//下载资源
		else if( status == StartupStatus.DOWNLOAD_ASSETS )
		{
			SetStartupStatus(StartupStatus.DOWNLOAD_ASSETS_ING);
			StartCoroutine( DownloadAssetsIE() );
		}
		//运行lua脚本
		else if(status == StartupStatus.ADD_LUA)
		{
			SetStartupStatus(StartupStatus.ADD_LUA_ING);
			AddLuaScript();
		}
		//初始化界面
		else if( status == StartupStatus.INIT_UI )
		{
			SetStartupStatus(StartupStatus.INIT_UI_ING);
			StartCoroutine(InitUiIE ());
		}
		//开始游戏
		else if( status == StartupStatus.START_GAME )
		{
			SetStartupStatus(StartupStatus.START_GAME_ING);
			DebugText.Log("StartGame");
		}
		//显示游戏界面
		else if( status == StartupStatus.SHOW_GAME )
		{
			// Final state: it removes the box and loading planes and destroys this component, so
			// Update stops, then frees unused resources and shows the game plane.
			SetStartupStatus(StartupStatus.SHOW_GAME_ING);
			BoxPlane.DestroySelf();
			LoadingPlane.DestroySelf();
			GameObject.Destroy(self.GetComponent<StartUp>());
			Resources.UnloadUnusedAssets();
			GlobalMain.ShowGamePlane();
		}
		else if( status == StartupStatus.GET_NOTICE )
		{
			SetStartupStatus(StartupStatus.GET_NOTICE_ING);
			StartCoroutine( GetNoticeInfoIE() );
		}
	}

	//获取审核状态
	private IEnumerator GetReviewIE()
	{
		LoginPlane.SetWaitPlane (true);
		WWWForm form = new WWWForm ();
		form.AddField("version", NetInfo.Client_version);
		form.AddField("channel", NetInfo.Channel_id);
		WWW www = new WWW (Config.GATE_SERVER + "/api/check_review", form);
		yield return StartCoroutine (WaitWww (www, GET_SERVER_STATUS_TIME_LIMIT));
		// A timeout leaves isDone false with no error, so the request is retried without a box;
		// after REQUEST_GATE_LIMIT (5) failures the notice is fetched instead.
		if (www.isDone == false || www.error != null) 
		{
			if(www.error!=null)
			{
				DebugText.Log(www.error);
				BoxPlane.OpenInfoPlane("GetReviewIE Error");
			}
			www.Dispose();
			requestGateCount++;
			if(requestGateCount>= REQUEST_GATE_LIMIT)
			{
				SetStartupStatus(StartupStatus.GET_NOTICE);
			}
			else
			{
				SetStartupStatus(StartupStatus.GET_REVIEW);
			}
			yield break;
		}
		DebugText.Log (www.text);
		// A response body of "1" turns review mode on; any other body turns it off.
		SdkManager.InitReview (www.text=="1");
		LoginPlane.SetWaitPlane (false);
		SdkManager.Login ();
	}

	//获取服务器信息
	private IEnumerator GetServerStatusIE()
	{
		LoginPlane.SetWaitPlane (true);
		WWWForm form = new WWWForm ();
		form.AddField("userid", NetInfo.User_id);
		form.AddField ("version", NetInfo.Client_version);
		int time = ToolText.GetTimeStamp ();
		form.AddField ("time", time);
		string devtype = "android";
		form.AddField("devtype",devtype);
		form.AddField("channel", NetInfo.Channel_id);
		form.AddField("zoneid", selectServerInfo.serverId);
		string sexStr = string.Empty;
		// Name and sex are sent only while FoundPlane has an active plane; otherwise sexStr stays
		// empty, and the signed string has an empty field, as in "3_u1__..." for zone 3 and user
		// u1.
		if( FoundPlane.HasPlaneActive() )
		{
			form.AddField("name", selectServerInfo.playerName);
			form.AddField("sex", selectServerInfo.sex);
			sexStr = selectServerInfo.sex.ToString();
		}
		//签名
		string sha1Str = selectServerInfo.serverId + "_" + NetInfo.User_id + "_" + sexStr + "_" + NetInfo.Channel_id + "_"+NetInfo.GateSign +"_" + NetInfo.Client_version + "_" + time + "_" + devtype;
		// The signed string joins zone id, user id, sex, channel, GateSign, version, timestamp and
		// the fixed devtype with underscores in this order, so changing the order changes the SHA1
		// sent as "sign".
		form.AddField("sign", ToolText.SHA1Encrypt(sha1Str));
		WWW www = new WWW(Config.GATE_SERVER + "/api/get_server", form);
		yield return StartCoroutine(WaitWww (www, GET_SERVER_STATUS_TIME_LIMIT));
		if (www.isDone == false || www.error != null) 
		{
			if(www.error!=null)
			{
				DebugText.Log(www.error);
				BoxPlane.OpenInfoPlane("GetServerStatusIE Error");
			}
			www.Dispose();
			// Server-info failures retry at once, with no attempt limit.
			SetStartupStatus(StartupStatus.GET_SERVER_STATUS);
			yield break;
		}
		DebugText.Log (www.text);
		JSON serverInfoJson = new JSON ();
		serverInfoJson.serialized = www.text;
		switch( (ServerStatus)serverInfoJson.ToInt("Result") )
		{
		case ServerStatus.SUCCEED:
			// On success the server's version replaces the client version and the protocol
			// endpoints are stored before NetTransport.Init. The asset base URL becomes Cdn +
			// version + "/": Cdn "cdn/" and version "1.2" give "cdn/1.2/", and CdnVer is later
			// appended to every asset URL.
			NetInfo.Client_version = serverInfoJson.ToString("Ver");
			NetInfo.Game_Protocol_Info = serverInfoJson.ToString("Gs");
			NetInfo.Chat_Protocol_Info = serverInfoJson.ToString("Cs");
			NetInfo.Public_IP = serverInfoJson.ToString("IP");
			NetTransport.Init();
			assetsServerUrl = serverInfoJson.ToString("Cdn")+NetInfo.Client_version+"/";
			assetsVersion = serverInfoJson.ToString("CdnVer");
            // Without a login plane the asset check starts at once; otherwise
            // LoadingPlane.StartLoading receives the next status.
            if (LoginPlane.self == null)
            {
                SetStartupStatus(StartupStatus.CHECK_ASSETS_UPDATE);
            }
            else
            {
                LoadingPlane.StartLoading(StartupStatus.CHECK_ASSETS_UPDATE);
            }
			break;
		case ServerStatus.SERVER_NOTICE:
			OpenNoticeInfo(serverInfoJson);
			break;
        case ServerStatus.NAME_EXIST:
            FoundPlane.ShowNameExistInfo();
            break;
		}
		// The wait plane is hidden whatever the result was.
		LoginPlane.SetWaitPlane (false);
	}

	public static void SetSelectServerInfo(ServerInfo serverInfo)
	{
		selectServerInfo = serverInfo;
	}

	public static void SetServerRoleName(string name)
	{
		// The name and sex stored here are what GetServerStatusIE sends while FoundPlane is
		// active.
		selectServerInfo.SetPlayerName (name);
	}

	public static void SetServerSex(int sex)
	{
		selectServerInfo.SetPlayerSex (sex);
	}

	public static ServerInfo GetSelectServerInfo()
	{
		return selectServerInfo;
	}

	private IEnumerator CheckAssetsUpdate()
	{
		//获取平台类型
		if (ToolText.platformMd5ConfigNameDic.ContainsKey (Application.platform)) {
			platformName = ToolText.platformMd5ConfigNameDic [Application.platform];
		} else {
            // Platforms missing from the table use the iPhone entry's name.
            platformName = ToolText.platformMd5ConfigNameDic[RuntimePlatform.IPhonePlayer];
		}
		//获取服务器上资源配置文件
		WWW www = new WWW (assetsServerUrl+"Md5Config"+platformName+".txt"+assetsVersion);
		// The config URL is assetsServerUrl + "Md5Config" + platform + ".txt" + CdnVer; a timeout
		// or error repeats the whole check.
		yield return StartCoroutine (WaitWww(www,CHECK_CONFIG_TIME_LIMIT));
		if (www.isDone == false || www.error != null) 
		{
			if(www.error!=null)
			{
				DebugText.Log(www.error);
				BoxPlane.OpenInfoPlane("CheckAssetsUpdate Error");
			}
			SetStartupStatus (StartupStatus.CHECK_ASSETS_UPDATE);
			yield break;
		}
		// The list is rebuilt on every check, so a retry does not add duplicate entries.
		downloadInfoList.Clear ();
		JSON js = new JSON ();
		DebugText.Log (www.text);
		js.serialized = www.text;
		//资源更新需要下载的信息
		string downloadInfoStr = string.Empty;
		//核对的资源数
		int checkCount = js.fields.Count;
		//已核对的资源数
		int checkSum = 0;
		//当文件中没有元素时，清除本地资源文件
		if (js.fields.Count == 0) {
			// An empty config deletes all local assets; the loop then queues nothing, and the flow
			// goes on to ADD_LUA.
			DeleteAssetFile();
		}
		foreach( KeyValuePair<string, object> i in js.fields )
		{
			//是否需要下载的信息部分
			if( i.Key == "Info" )
			{
				downloadInfoStr = i.Value.ToString();
			}
			else
			{
				// Each key other than "Info" maps to an array holding the MD5 string and then the
				// length; the bundle file is that key plus ".unity3d".
				string[] assetInfo = js.ToArray<string>(i.Key);
				string md5Str = assetInfo[0];
				int len = int.Parse(assetInfo[1]);
				//资源文件名是由配置文件的key值+资源格式得来
				string assetName = i.Key + ".unity3d";
				//文件路径
				string finPath = ToolText.GetDataPath(assetName);
				using( WWW assetWWW = new WWW(finPath) )
				{
					//检查本地资源，并校验资源的MD5值
					yield return assetWWW;
					// A local file that cannot be read, or whose MD5 differs, is queued for
					// download with its listed length.
					if(assetWWW.error == null)
					{
						string localAssetMd5 = ToolText.GetMD5Hash(assetWWW.bytes);
						if( md5Str != localAssetMd5 )
						{
							DebugText.Log("MD5 Error:"+assetName);
							downloadInfoList.Add(new DownloadInfo(assetName, len));
						}
					}
					else
					{
						DebugText.Log("Check Error:"+assetName);
						downloadInfoList.Add(new DownloadInfo(assetName, len));
					}
				}
			}
			checkSum++;
			// checkCount includes the "Info" key, so progress reaches 100 only on the last field;
			// 3 of 4 fields gives (int)(0.75 * 100) = 75.
			int checkProgress = (int)((float)checkSum / checkCount * 100);
			string currentCheckInfo = "("+checkProgress.ToString()+")";
			LoadingPlane.SetLoadingOtherText(currentCheckInfo);
		}
		DebugText.Log("Down Num:"+downloadInfoList.Count);
		//如果资源不需要下载，进入初始化lua脚本状态
		if(downloadInfoList.Count == 0)
		{
			// With nothing to download, the download and the version save are skipped.
			SetStartupStatus(StartupStatus.ADD_LUA);
		}
		//如果需要下载，但是配置文件没有下载信息，马上进行下载。如果有则开启信息框
		else
		{
			if(downloadInfoStr == string.Empty)
			{
				// Without Info text the download starts without asking; otherwise the text is
				// shown with DownloadAssets as its callback.
				DownloadAssets();
			}
			else
			{
				int downloadLen = 0;
				foreach (DownloadInfo i in downloadInfoList) 
				{
					downloadLen += i.len;
				}
				//将下载信息(xx Mb)替换成实际的下载数据
				if(downloadInfoStr.Contains("@1"))
				{
					// The total is shown in millions with one decimal: 2,345,678 / 100000 = 23.45,
					// truncated to 23, then divided by 10 gives 2.3 in place of "@1".
					float showDownloadLen = (int)((float)downloadLen/100000);
					showDownloadLen = showDownloadLen/10;
					downloadInfoStr = downloadInfoStr.Replace("@1", showDownloadLen.ToString());
				}
				BoxPlane.OpenInfoPlane(downloadInfoStr, DownloadAssets);
			}

		}
	}

	private static void DownloadAssets()
	{
		SetStartupStatus(StartupStatus.DOWNLOAD_ASSETS);
	}

	//下载assetBundle文件
	private IEnumerator DownloadAssetsIE()
	{
		// Progress is the finished files' listed lengths plus the current file's share from
		// GetCurrentLen, taken over the total listed length.
		int currentSumLen = 0;
		int downloadSumLen = 0;
		foreach (DownloadInfo i in downloadInfoList) 
		{
			downloadSumLen += i.len;
		}
		for(int i=0; i<downloadInfoList.Count; i++)
		{
			DownloadInfo assetInfo = downloadInfoList[i];
			// Each file is fetched from assetsServerUrl + platform + "/" + name + CdnVer.
			string assetPath = assetsServerUrl+platformName+"/"+assetInfo.assetName+assetsVersion;
			DebugText.Log("Down Path:"+assetPath);
			using( WWW www = new WWW(assetPath) )
			{
				while(true)
				{
					// The request is polled each frame, not yielded once, so the progress text can
					// update while it runs.
					if(www.error != null || www.isDone)
					{
						break;
					}
					float currentLen = currentSumLen + assetInfo.GetCurrentLen(www.progress);
					int currentProgress = (int)((currentLen / downloadSumLen)*100);
					string currentDownloadInfo = "("+currentProgress.ToString()+")";
					LoadingPlane.SetLoadingOtherText(currentDownloadInfo);
					yield return null;
				}
				if(www.error == null)
				{
					byte[] fileBytes = www.bytes;
					string savePath = Application.persistentDataPath+"/"+assetInfo.assetName;
					FileInfo fileInfo = new FileInfo(savePath);
					try 
					{
						// The save path must resolve inside persistentDataPath; a name that leaves
						// it, for example through "..", throws here and stops the update like a
						// write error.
						if(!IsInsideDataPath(savePath))
						{
							throw new IOException("Invalid asset path: " + assetInfo.assetName);
						}
						if(!Directory.Exists(fileInfo.DirectoryName))
						{
							Directory.CreateDirectory(fileInfo.DirectoryName);
						}
						DebugText.Log("Save:"+savePath);
						using(FileStream fs = fileInfo.Create())
						{
							fs.Write(fileBytes, 0, fileBytes.Length);
							fs.Close();
						}
						currentSumLen += assetInfo.len;
					}
					catch(System.Exception)
					{
						//资源未保存时停止更新，不保存版本也不运行lua脚本
						BoxPlane.OpenInfoPlane("Write Assets Error");
						// Stopping here saves no version and never reaches ADD_LUA.
						yield break;
					}
				}
				else
				{
					// Decrementing i makes the loop's i++ fetch the same file again after the box
					// is shown.
					i--;
					BoxPlane.OpenInfoPlane("Downlaod Error");
				}
			}
		}
		// The version is stored only once every file has been saved.
		PlayerPrefs.SetString(VERSION_KEY, NetInfo.Client_version);
		SetStartupStatus(StartupStatus.ADD_LUA);
	}

	private static bool IsInsideDataPath(string path)
	{
		// The trailing separator makes the prefix test match whole folder names: with base
		// "/data/app/", "/data/app2/x" fails but "/data/app/Atlas/a" passes. The ordinal compare
		// is case-sensitive.
		string basePath = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		return Path.GetFullPath(path).StartsWith(basePath, System.StringComparison.Ordinal);
	}

	private IEnumerator GetNoticeInfoIE()
	{
		// Reset so GET_REVIEW gets another REQUEST_GATE_LIMIT attempts after the notice.
		requestGateCount = 0;
		WWW www = new WWW(Config.GetNoticeServer());
		yield return StartCoroutine (WaitWww (www, GET_SERVER_STATUS_TIME_LIMIT));
		// A notice is shown only on success; either way the flow returns to GET_REVIEW.
		if (www.isDone && www.error == null) 
		{
			OpenNoticeInfo(new JSON{ serialized = www.text });
		}
		SetStartupStatus(StartupStatus.GET_REVIEW);
	}

	private static void OpenNoticeInfo(MiniJSON2.JSON serverInfoJson)
	{
		string info = serverInfoJson.ToString("Notice");
		// UpdateURL is kept for OpenUpdateUrl, which the info box receives as its callback.
		updateURL = serverInfoJson.ToString("UpdateURL");
		BoxPlane.OpenInfoPlane(info, OpenUpdateUrl);
		FoundPlane.SetClick(true);
	}

	private static void AddLuaScript()
	{
		DebugText.Log("Lua Run");
		SdkManager.self.gameObject.AddComponent<LuaManager> ();
	}

	private IEnumerator InitUiIE()
	{
		DebugText.Log("InitUI");
		GameObject bgmObj = GameObject.Find ("sou_LoginBGM");
		// Fades the login music by 0.5 volume per second, so full volume takes about two seconds.
		// AudioSource volume stops at 0, which ends the loop; no next status is set here.
		while(true)
		{
			if(bgmObj != null)
			{
				bgmObj.audio.volume -= Time.deltaTime * 0.5f;
				if(bgmObj.audio.volume == 0)
				{
					break;
				}
			}
			yield return null;
		}
	}

	//www加载等待
	public static IEnumerator WaitWww(WWW www, float timeLimit)
	{
		// Returns when the request finishes or timeLimit seconds of game time pass. It never
		// cancels the WWW, so callers detect a timeout by isDone being false.
		float startTime = Time.time;
		while(true)
		{
			if(www.isDone || Time.time - startTime >= timeLimit)
			{
				break;
			}
			yield return null;
		}
	}

	private static void OpenUpdateUrl()
	{
		// An empty update URL quits the app instead of opening a page.
		if (updateURL == string.Empty) {
			Application.Quit ();
		} else {
			Application.OpenURL (updateURL);
		}
	}

	public static void DestroyBG()
	{
		if (self != null) {
			Destroy (self.transform.FindChild ("BG").gameObject);
		}
	}

	//清除本地资源
	private static void DeleteLastVersionDirectory(string path)
	{
		// Deletes recursively, and errors here are not caught.
		if (Directory.Exists (path)) {
			DirectoryInfo dirInfo = new DirectoryInfo (path);
			dirInfo.Delete(true);
		}
	}

	private static void DeleteLastVersionFile(string path)
	{
		// Each failure is shown in an info box instead of being thrown, so DeleteAssetFile still
		// goes on to the other entries.
		if (File.Exists (path)) {
			try {
				File.Delete (path);
			}catch(System.Exception e){
				BoxPlane.OpenInfoPlane(e.ToString());
			}
		}
		if (Directory.Exists (path)) {
			try{
				Directory.Delete (path, true);
			}catch(System.Exception e){
				BoxPlane.OpenInfoPlane(e.ToString());
			}
		}
	}

	private static void DeleteAssetFile()
	{
		foreach (string i in assetFolderArr) {
			DeleteLastVersionFile (Application.persistentDataPath+"/"+i);
		}
	}

	private static void ClearLastVersionData()
	{
		// On a version change all listed assets are deleted and the stored version is reset to
		// APP_VERSION, so the later MD5 check queues every file for download again.
		if (Config.IsChangeVersion()) {
			DeleteAssetFile ();
			NetInfo.Client_version = Config.APP_VERSION;
			PlayerPrefs.SetString(VERSION_KEY, NetInfo.Client_version);
		}
	}
}
