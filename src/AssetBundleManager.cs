/*
 * Keeps loaded AssetBundles in a static dictionary keyed by name and loads new ones from the local
 * data path. DownloadAssetBundle reads the file, passes its bytes through
 * ToolText.SetEncryptOrDecrypt and builds the bundle, then hands it to the callback without
 * storing it. GetAssetBundle finds a bundle only after AddAssetBundle has stored it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleManager : MonoBehaviour 
{
	//所有资源文件的
	private static Dictionary<string, AssetBundle> assetBundleDic = new Dictionary<string, AssetBundle>();
	//卸载资源文件
	public static void UnloadAsset(string objName)
	{
		if( assetBundleDic.ContainsKey(objName) )
		{
			// Unload(true) also destroys objects already loaded from the bundle before the entry
			// is removed.
			assetBundleDic[objName].Unload(true);
			assetBundleDic.Remove(objName);
		}
	}
	//保存资源文件
	public static void AddAssetBundle(string objName, AssetBundle assetBundle)
	{
		// Dictionary.Add throws on a name that is already stored, so call UnloadAsset first to
		// replace a bundle.
		assetBundleDic.Add(objName, assetBundle);
	}

	public static IEnumerator DownloadAssetBundle(string objName, System.Action<string, AssetBundle> callBackAction=null)
	{
		string finPath = ToolText.GetDataPath(objName+".unity3d");
		DebugText.Log("load:"+objName, DebugLevel.ASSET);
		using(WWW www = new WWW(finPath))
		{
			yield return www;
			byte[] bytes = www.bytes;
			ToolText.SetEncryptOrDecrypt(bytes);
			AssetBundle assetBundle = AssetBundle.CreateFromMemoryImmediate(bytes);
			if(callBackAction != null)
			{
				callBackAction.Invoke(objName,assetBundle);
			}
		}
	}
	
	public static AssetBundle GetAssetBundle(string objName)
	{
		if( assetBundleDic.ContainsKey(objName) )
		{
			return assetBundleDic[objName];
		}
		return null;
	}

}
