/*
 * Fixed client settings: server addresses, the SDK platform, and the install version, which is
 * checked against the copy saved in PlayerPrefs.
 */
using UnityEngine;

/// <summary>
/// 客户端设置：服务器地址指向本机（测试改为自己的端口）
/// </summary>
public class Config
{
	//安装包版本，与PlayerPrefs中保存的不同时清除旧资源
	public const string APP_VERSION = "1.5.0";
	private const string APP_VERSION_KEY = "AppVersion";

	public static string GATE_SERVER = "http://127.0.0.1:8650";
	public static string NOTICE_SERVER = "http://127.0.0.1:8650/notice";
	//SDK平台；ANYSDK的登录接口为空，不会自行登录
	public static SdkPlatform sdk = SdkPlatform.MELVOFEN;

	public static string GetNoticeServer()
	{
		return NOTICE_SERVER;
	}

	//版本变化时返回true一次，并保存新版本
	public static bool IsChangeVersion()
	{
		// A first run has no saved value, so the empty default differs and it counts as a change.
		if (PlayerPrefs.GetString(APP_VERSION_KEY, string.Empty) == APP_VERSION)
		{
			return false;
		}
		PlayerPrefs.SetString(APP_VERSION_KEY, APP_VERSION);
		return true;
	}
}
