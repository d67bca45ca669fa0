/*
 * Reads the Config bundle's JSON into static arrays once: Init keeps the texts and filter words
 * and passes the name parts to FoundPlane, returning at once after textArr is set. GetText gives
 * an empty string for ids out of range or before Init.
 */
using System;
using UnityEngine;
using MiniJSON2;

/// <summary>
/// 文本管理：从Config资源读入文本、随机名称和屏蔽字（Config资源之后会被卸载，所以只读一次并留在内存）
/// Config: {"Text":[text of id 0, id 1, ...],"AdjectiveName":"a,b","SuffixName":"x,y","Filter":["word",...]}
/// </summary>
public class TextManager
{
	private const string CONFIG_NAME = "Config";
	private static string[] textArr;
	private static string[] filterArr;

	public static void Init()
	{
		if (textArr != null)
		{
			return;
		}
		JSON json = new JSON();
		json.serialized = (AssetBundleManager.GetAssetBundle(CONFIG_NAME).mainAsset as TextAsset).text;
		textArr = json.ToArray<string>("Text");
		filterArr = json.ToArray<string>("Filter");
		FoundPlane.InitAdjectiveName(json.ToString("AdjectiveName"));
		FoundPlane.InitSuffixName(json.ToString("SuffixName"));
	}

	public static string GetText(int id)
	{
		if (textArr == null || id < 0 || id >= textArr.Length)
		{
			return string.Empty;
		}
		return textArr[id];
	}

	//名称含屏蔽字时返回false
	public static bool IsPass(string name)
	{
		foreach (string word in filterArr)
		{
			// Empty filter entries are skipped; with the filter word "bad", the name "MyBadName"
			// fails because matching ignores case.
			if (word != string.Empty && name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return false;
			}
		}
		return true;
	}
}
