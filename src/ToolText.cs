/*
 * Static helpers for a resource's file URL, lowercase hex SHA-1 and MD5 digests, the Unix time in
 * seconds, and saved volume levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// 工具方法：资源路径、签名、MD5、时间戳、音量设置
/// </summary>
public class ToolText
{
	private const string SOUND_VOLUME_KEY = "SoundVolume";
	private const string MUSIC_VOLUME_KEY = "MusicVolume";

	//平台对应的资源配置文件名（也是CDN上的平台目录）
	public static Dictionary<RuntimePlatform, string> platformMd5ConfigNameDic = new Dictionary<RuntimePlatform, string>
	{
		{ RuntimePlatform.Android, "Android" },
		{ RuntimePlatform.IPhonePlayer, "IOS" }
	};

	//WWW地址：已下载到persistentDataPath的资源优先，否则用包内StreamingAssets的资源
	public static string GetDataPath(string assetName)
	{
		string path = Application.persistentDataPath + "/" + assetName;
		if (!File.Exists(path))
		{
			path = Application.streamingAssetsPath + "/" + assetName;
		}
		return "file://" + path;
	}

	//资源加解密不在此处：字节保持原样
	public static void SetEncryptOrDecrypt(byte[] bytes)
	{
	}

	public static string SHA1Encrypt(string str)
	{
		// The text is hashed as UTF-8 and written as 40 lowercase hex digits; the MD5 below gives
		// 32.
		return ToHex(SHA1.HashData(Encoding.UTF8.GetBytes(str)));
	}

	public static string GetMD5Hash(byte[] bytes)
	{
		return ToHex(MD5.HashData(bytes));
	}

	private static string ToHex(byte[] hash)
	{
		return Convert.ToHexString(hash).ToLowerInvariant();
	}

	public static int GetTimeStamp()
	{
		// Whole seconds since the Unix epoch in UTC, cast to int.
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public static float GetSoundVolume()
	{
		// Both volumes are 1 when nothing has been saved under their key.
		return PlayerPrefs.GetFloat(SOUND_VOLUME_KEY, 1f);
	}

	public static float GetMusicVolume()
	{
		return PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, 1f);
	}
}
