using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NLua;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the servers stand-in on free ports of 127.0.0.1, points Config at it and builds the scene
/// as the example host does, with a persistentDataPath of its own. tests/run gives each test its own
/// process, since the scripts keep static singletons.
/// </summary>
public sealed class Harness : IDisposable
{
	public readonly GateServer server;
	public readonly string dataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));

	public Harness(bool buildScene = true)
	{
		server = new GateServer(Path.Combine(AppContext.BaseDirectory, "data"), FreePort(), FreePort());
		server.Start();
		Config.GATE_SERVER = "http://127.0.0.1:" + server.httpPort;
		Config.NOTICE_SERVER = Config.GATE_SERVER + "/notice";
		if (buildScene)
		{
			Build();
		}
	}

	public void Build()
	{
		Scene.Build(Path.Combine(Root, "Assets", "StreamingAssets"), dataPath);
	}

	public static string Root
	{
		get
		{
			DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!Directory.Exists(Path.Combine(dir.FullName, "Assets")))
			{
				dir = dir.Parent;
			}
			return dir.FullName;
		}
	}

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public static bool Until(Func<bool> condition, float seconds = 15f)
	{
		return Engine.RunUntil(condition, seconds);
	}

	public static void Click(string path)
	{
		GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
	}

	public static string TextOf(string path)
	{
		GameObject obj = GameObject.Find(path);
		return obj == null ? null : obj.GetComponent<Text>().text;
	}

	public static bool LoggedIn()
	{
		return GameObject.Find("AllServerList/Content/ServerList1") != null;
	}

	//the Lua game as LuaManager starts it, from an LS bundle already downloaded
	public void StartLua()
	{
		Directory.CreateDirectory(dataPath);
		File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "cdn", "Android", "LS.unity3d"), Path.Combine(dataPath, "LS.unity3d"));
		SdkManager.self.gameObject.AddComponent<LuaManager>();
		Assert(Until(() => Lua("calls") != null), "Lua started");
	}

	public static object Lua(string global)
	{
		LuaManager luaManager = SdkManager.self.GetComponent<LuaManager>();
		return luaManager == null || luaManager.luaState == null ? null : luaManager.luaState[global];
	}

	static void Assert(bool condition, string what)
	{
		Xunit.Assert.True(condition, what);
	}

	public void Dispose()
	{
		server.Dispose();
		try
		{
			Directory.Delete(dataPath, true);
		}
		catch (IOException)
		{
		}
	}
}
