using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MiniJSON2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameEntryTests
{
	static void StartOn(string server)
	{
		Assert.True(Harness.Until(Harness.LoggedIn));
		Harness.Click("btn_Server");
		Harness.Click("AllServerList/Content/" + server);
		Harness.Click("tra_ServerBtn/btn_StartGame");
	}

	static JSON Get(string url, WWWForm form = null)
	{
		WWW www = new WWW(url, form);
		Assert.True(Harness.Until(() => www.isDone));
		return new JSON { serialized = www.text };
	}

	[Fact]
	public void CreateCharacterRefusesEmptyFilteredAndTakenNamesThenLoads()
	{
		using (Harness h = new Harness())
		{
			StartOn("ServerList1");
			Assert.True(Harness.Until(() => GameObject.Find("FoundPlane(Clone)") != null));
			Assert.Null(GameObject.Find("tra_ServerBtn"));
			SkeletonAnimation role = GameObject.Find("anim_Role").GetComponent<SkeletonAnimation>();
			Assert.Equal("ManSkeleton", role.shownAsset.name);
			Assert.Equal(1, StartUp.GetSelectServerInfo().sex);
			Harness.Click("btn_RandomName");
			InputField input = GameObject.Find("tex_BG/InputField").GetComponent<InputField>();
			Assert.Matches("^(Brave|Silent|Swift|Golden|Iron)(Fox|Blade|Wind|Hawk|Stone)$", input.text);
			GameObject.Find("btn_Woman").GetComponent<Toggle>().isOn = true;
			Assert.False(GameObject.Find("btn_Man").GetComponent<Toggle>().isOn);
			Assert.Equal("WomanSkeleton", role.shownAsset.name);
			Assert.Equal(0, StartUp.GetSelectServerInfo().sex);

			string[] names = { " ", "TheAdmin", "Ash" };
			string[] answers = { "Please enter a name", "That name holds a word that is not allowed", "That name is taken" };
			for (int i = 0; i < names.Length; i++)
			{
				input.text = names[i];
				Harness.Click("FoundPlane(Clone)/btn_StartGame");
				Assert.True(Harness.Until(() => Harness.TextOf("BoxPanel/text_Box") == answers[i]), answers[i]);
				Harness.Click("BoxPanel/btn_Confirm");
			}
			input.text = "New Hero";
			Harness.Click("FoundPlane(Clone)/btn_StartGame");
			Assert.True(Harness.Until(() => GameObject.Find("LoadingPanel") != null && GameObject.Find("FoundPlane(Clone)") == null));
			WWWForm form = new WWWForm();
			form.AddField("uid", "1001");
			Assert.Equal(new[] { "1", "NewHero" }, Get(Config.GATE_SERVER + "/api/login_melvofen", form).ToArray<string>("Plist").Take(2));
		}
	}

	[Fact]
	public void EnterGameDownloadsStartsLuaAndShowsTheGameThenASecondStartDownloadsNothing()
	{
		using (Harness h = new Harness())
		{
			StartOn("ServerList2");
			AudioSource music = GameObject.Find("LoadingPanel/sou_LoginBGM").audio;
			Assert.True(Harness.Until(() => Harness.TextOf("BoxPanel/text_Box") == "The update needs 0 MB. Download now?"));
			Harness.Click("BoxPanel/btn_Confirm");
			Assert.True(Harness.Until(() => Harness.Lua("shown") is bool));
			Assert.True(music.volume < 1f);
			//destroyed: Unity's fake null
			Assert.True(LoginPlane.self == null && LoadingPlane.self == null && BoxPlane.self == null);
			Assert.Null(GameObject.Find("StartUp").GetComponent<StartUp>());
			Assert.Equal("1.5.1", PlayerPrefs.GetString("Version"));
			JSON md5Config = Get(Config.GATE_SERVER + "/cdn/1.5.1/Md5ConfigAndroid.txt");
			foreach (string key in md5Config.fields.Keys.Where(k => k != "Info"))
			{
				Assert.Equal(md5Config.ToArray<string>(key)[0], ToolText.GetMD5Hash(File.ReadAllBytes(Path.Combine(h.dataPath, key + ".unity3d"))));
			}

			//the scene again, with the files kept
			foreach (GameObject root in Engine.Objects.Where(o => o.transform.parent == null))
			{
				Object.Destroy(root);
			}
			int downloads = Engine.Log.Count(l => l.Contains("Down Path:"));
			h.Build();
			StartOn("ServerList2");
			bool boxShown = false;
			Assert.True(Harness.Until(() =>
			{
				boxShown |= BoxPlane.IsActive();
				return Harness.Lua("shown") is bool;
			}));
			Assert.False(boxShown);
			Assert.Equal(downloads, Engine.Log.Count(l => l.Contains("Down Path:")));
		}
	}

	[Fact]
	public void ADownloadNamedOutsideTheDataFolderIsRefused()
	{
		using (Harness h = new Harness())
		using (HttpListener gate = new HttpListener())
		{
			//a gate and CDN of the test's own, whose Md5Config names a file outside the data folder
			string url = "http://127.0.0.1:" + Harness.FreePort();
			gate.Prefixes.Add(url + "/");
			gate.Start();
			Task.Run(() =>
			{
				while (gate.IsListening)
				{
					HttpListenerContext context = gate.GetContext();
					string path = context.Request.Url.AbsolutePath;
					byte[] body = Encoding.UTF8.GetBytes(path == "/api/get_server" ? "{\"Result\":0,\"Ver\":\"9\",\"Cdn\":\"" + url + "/\"}"
						: path.Contains("Md5Config") ? "{\"../outside\":[\"0\",\"1\"]}" : "x");
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			Assert.True(Harness.Until(Harness.LoggedIn));
			Config.GATE_SERVER = url;
			Harness.Click("tra_ServerBtn/btn_StartGame");
			Assert.True(Harness.Until(() => Harness.TextOf("BoxPanel/text_Box") == "Write Assets Error"));
			Assert.False(File.Exists(Path.Combine(h.dataPath, "..", "outside.unity3d")));
			//the update stops there: no version saved, no Lua start
			Assert.False(Harness.Until(() => Engine.Log.Contains("[NORMAL] Lua Run"), 1f));
			Assert.Equal("1.5.0", PlayerPrefs.GetString("Version"));
		}
	}

	[Fact]
	public void AZoneMarkedForNoticeShowsItAndOkWithoutUrlQuits()
	{
		using (Harness h = new Harness())
		{
			StartOn("ServerList4");
			Assert.True(Harness.Until(() => Harness.TextOf("BoxPanel/text_Box") == "S4 is closed for upkeep."));
			Harness.Click("BoxPanel/btn_Confirm");
			Assert.True(Engine.quit);
		}
	}

	[Fact]
	public void LoadingScreenNamesEachStepWithItsProgressAndReaches100()
	{
		using (Harness h = new Harness())
		{
			StartOn("ServerList2");
			Text info = GameObject.Find("text_LoadingInfo").GetComponent<Text>();
			Text dots = GameObject.Find("text_Loading").GetComponent<Text>();
			Transform point = GameObject.Find("img_Point").transform;
			List<string> infos = new List<string>();
			HashSet<string> dotTexts = new HashSet<string>();
			Assert.True(Harness.Until(() =>
			{
				infos.Add(info.text);
				dotTexts.Add(dots.text);
				if (BoxPlane.IsActive())
				{
					Harness.Click("BoxPanel/btn_Confirm");
				}
				return LoadingPlane.self == null;
			}));
			string[] steps = { "Connecting to the server", "Checking resources", "Downloading resources", "Starting the game" };
			Assert.All(steps, step => Assert.Contains(infos, i => i.StartsWith(step)));
			int[] percents = infos.Where(i => i.Length > 0).Select(i => int.Parse(Regex.Match(i, "(\\d+)%$").Groups[1].Value)).ToArray();
			Assert.Equal(percents.OrderBy(p => p), percents);
			Assert.EndsWith("Starting the game100%", info.text);
			Assert.Equal(400f, point.position.x);
			Assert.Superset(new HashSet<string> { "Loading.", "Loading..", "Loading..." }, dotTexts);
		}
	}
}
