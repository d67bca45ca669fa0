/*
 * A coroutine started on wake loads the LS bundle, copies its script text and unloads the bundle,
 * then builds an NLua state, exposes the assembly and each CustomLuaClass-marked class as a
 * global, and runs the script. Only afterwards is GlobalMain added, so its calls find a ready
 * state, and startup moves to INIT_UI and one frame later to START_GAME.
 */
using System;
using System.Collections;
using UnityEngine;
using NLua;
using SLua;

/// <summary>
/// 启动Lua游戏：加载LS资源，创建Lua（带有所有[CustomLuaClass]类，按类名可用），运行脚本，
/// 添加GlobalMain，然后推进启动流程：INIT_UI，下一帧START_GAME
/// </summary>
public class LuaManager : MonoBehaviour
{
	private const string LUA_SCRIPT_NAME = "LS";
	public Lua luaState;

	void Awake()
	{
		StartCoroutine(StartLuaIE());
	}

	IEnumerator StartLuaIE()
	{
		yield return StartCoroutine(AssetBundleManager.DownloadAssetBundle(LUA_SCRIPT_NAME, AssetBundleManager.AddAssetBundle));
		string script = (AssetBundleManager.GetAssetBundle(LUA_SCRIPT_NAME).mainAsset as TextAsset).text;
		AssetBundleManager.UnloadAsset(LUA_SCRIPT_NAME);

		luaState = new Lua();
		luaState.LoadCLRPackage();
		luaState.DoString("luanet.load_assembly('" + typeof(LuaManager).Assembly.GetName().Name + "')");
		foreach (Type type in typeof(LuaManager).Assembly.GetTypes())
		{
			if (type.IsDefined(typeof(CustomLuaClassAttribute), false))
			{
				// A marked class Foo in namespace Bar becomes the Lua global Foo via
				// luanet.import_type('Bar.Foo'); two marked classes with the same short name
				// overwrite each other.
				luaState.DoString(type.Name + " = luanet.import_type('" + type.FullName + "')");
			}
		}
		luaState.DoString(script);

		gameObject.AddComponent<GlobalMain>();
		StartUp.SetStartupStatus(StartupStatus.INIT_UI);
		yield return null;
		StartUp.SetStartupStatus(StartupStatus.START_GAME);
	}

	void OnDestroy()
	{
		if (luaState != null)
		{
			luaState.Dispose();
			luaState = null;
		}
	}
}
