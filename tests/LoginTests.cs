using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LoginTests
{
	[Fact]
	public void StartShowsTheLoginScreenAsksForReviewAndClearsOldAssets()
	{
		// The scene is not built yet, so stale files can be planted in the data folder before
		// startup runs.
		using (Harness h = new Harness(false))
		{
			Directory.CreateDirectory(Path.Combine(h.dataPath, "Atlas"));
			// A leftover LS bundle and Atlas folder stand for assets from an earlier run; the
			// checks below expect startup to delete both.
			File.WriteAllText(Path.Combine(h.dataPath, "LS.unity3d"), "old");
			h.Build();
			Assert.Contains(NativeSdk.calls, c => c.StartsWith("1:") && c.Contains("YOUR_APP_KEY"));
			Assert.Equal("android_gp2_ttdbl", NetInfo.Channel_id);
			// The version label appears asynchronously, so it is waited for before its text is
			// compared.
			Assert.True(Harness.Until(() => Harness.TextOf("tra_ServerBtn/text_Version") != null));
			Assert.Equal("v1.5.0", Harness.TextOf("tra_ServerBtn/text_Version"));
			Assert.Null(GameObject.Find("StartUp/BG"));
			Assert.False(File.Exists(Path.Combine(h.dataPath, "LS.unity3d")));
			Assert.False(Directory.Exists(Path.Combine(h.dataPath, "Atlas")));
			//the review answer leads to the SDK login
			Assert.True(Harness.Until(() => NativeSdk.calls.Contains("2:")));
			Assert.True(Harness.Until(() => GameObject.Find("tex_Title") != null));
			// playCount of exactly 1 shows the title sound is started once, not again when the
			// title appears.
			Assert.Equal(1, GameObject.Find("sou_Title").audio.playCount);
			Assert.Null(GameObject.Find("WaitPlane"));
		}
	}

	[Fact]
	public void LoginFillsBothServerListsAndSelectsThePlayersServer()
	{
		using (Harness h = new Harness())
		{
			// LoggedIn only checks that the first entry of the full server list exists, which
			// happens after login and the gate answer.
			Assert.True(Harness.Until(Harness.LoggedIn));
			Assert.Equal("S1 Dawn", Harness.TextOf("AllServerList/Content/ServerList1/text_ServerName"));
			// Server 1 has no state badge, while servers 2 and 3 play the hot and new animator
			// states.
			Assert.Null(GameObject.Find("AllServerList/Content/ServerList1/tex_State"));
			Assert.Equal("StateHot", GameObject.Find("AllServerList/Content/ServerList2/tex_State").GetComponent<Animator>().playedState);
			Assert.Equal("StateNew", GameObject.Find("AllServerList/Content/ServerList3/tex_State").GetComponent<Animator>().playedState);
			Assert.Equal("Rowan", Harness.TextOf("PlayServerList/Content/ServerList2/text_RoleInfo"));
			// The played list holds only server 2, where the account has the role Rowan, so there
			// is no entry 1.
			Assert.Null(GameObject.Find("PlayServerList/Content/ServerList1"));
			Assert.Equal(2, StartUp.GetSelectServerInfo().serverId);
			Assert.Equal("S2 Storm", Harness.TextOf("btn_Server/text_Info"));
			Assert.Equal("Switch account", Harness.TextOf("btn_Login/text_Info"));
			Assert.Equal("1001", NetInfo.User_id);
		}
	}

	[Fact]
	public void ServerButtonShowsTheListAnEntrySelectsAndTheBackgroundHides()
	{
		using (Harness h = new Harness())
		{
			Assert.True(Harness.Until(Harness.LoggedIn));
			Transform list = GameObject.Find("tex_ServerInfoBG").transform;
			// The list panel is hidden by moving it to x 1000 and shown at x 0, not by
			// deactivating it.
			Assert.Equal(1000f, list.localPosition.x);
			Harness.Click("btn_Server");
			Assert.Equal(0f, list.localPosition.x);
			Assert.Null(GameObject.Find("tra_ServerBtn"));

			Harness.Click("AllServerList/Content/ServerList3");
			Assert.Equal(3, StartUp.GetSelectServerInfo().serverId);
			Assert.Equal("S3 Frost", Harness.TextOf("btn_Server/text_Info"));
			Assert.Equal(1000f, list.localPosition.x);

			Harness.Click("btn_Server");
			// Opening the list again and clicking the background must hide it without changing the
			// selection made above.
			Harness.Click("btn_BG");
			Assert.Equal(1000f, list.localPosition.x);
			Assert.NotNull(GameObject.Find("tra_ServerBtn"));
		}
	}

	[Fact]
	public void LogoutAsksThenResetsTextsAndHidesTheLists()
	{
		using (Harness h = new Harness())
		{
			Assert.True(Harness.Until(Harness.LoggedIn));
			Harness.Click("btn_Login");
			Assert.Equal("Log out of this account?", Harness.TextOf("BoxPanel/text_Box"));
			// Confirming the box is what logs out; the box text alone changes nothing.
			Harness.Click("BoxPanel/btn_True");
			Assert.Contains("3:", NativeSdk.calls);
			Assert.False(SdkManager.IsLogined());
			Assert.Equal("Log in", Harness.TextOf("btn_Login/text_Info"));
			Assert.Equal("Choose a server", Harness.TextOf("btn_Server/text_Info"));
			Assert.Null(GameObject.Find("ServerList2"));
			//a click before login asks the SDK to log in instead
			int logins = NativeSdk.calls.Count(c => c == "2:");
			Harness.Click("btn_Server");
			Assert.Equal(logins + 1, NativeSdk.calls.Count(c => c == "2:"));
		}
	}

	[Fact]
	public void AGateErrorAtLoginShowsOneBoxWhoseOkAsksAgain()
	{
		using (Harness h = new Harness())
		{
			Assert.True(Harness.Until(Harness.LoggedIn));
			Harness.Click("btn_Login");
			Harness.Click("BoxPanel/btn_True");
			// Pointing the gate at a free port with nothing listening makes the next request fail
			// with a refused connection.
			string gate = Config.GATE_SERVER;
			Config.GATE_SERVER = "http://127.0.0.1:" + Harness.FreePort();
			Harness.Click("btn_Server");
			Assert.True(Harness.Until(() => Harness.TextOf("BoxPanel/text_Box") == "GetServerInfo Error"));
			// Until with a one second limit must time out, which means at most one refused
			// connection was logged, so the failure does not retry on its own.
			Assert.False(Harness.Until(() => Engine.Log.Count(l => l.Contains("Connection refused")) > 1, 1f));
			Assert.Null(GameObject.Find("WaitPlane"));
			Config.GATE_SERVER = gate;
			Harness.Click("BoxPanel/btn_Confirm");
			Assert.True(Harness.Until(Harness.LoggedIn));
		}
	}

	[Fact]
	public void EscapeAsksAndOkQuits()
	{
		using (Harness h = new Harness())
		{
			Assert.True(Harness.Until(() => Harness.TextOf("tra_ServerBtn/text_Version") != null));
			// The key press only takes effect in a frame, hence Engine.Frame before the box is
			// checked.
			Engine.PressKey(KeyCode.Escape);
			Engine.Frame();
			Assert.Equal("Quit the game?", Harness.TextOf("BoxPanel/text_Box"));
			// Escape alone only asks; quitting waits for the confirm button.
			Assert.False(Engine.quit);
			Harness.Click("BoxPanel/btn_True");
			Assert.True(Engine.quit);
		}
	}

	[Fact]
	public void AGateThatFailsFiveTimesShowsTheNoticeWhoseOkOpensItsUrl()
	{
		using (Harness h = new Harness(false))
		{
			// The gate is pointed at a dead port before Build, so every startup request to it is
			// refused.
			Config.GATE_SERVER = "http://127.0.0.1:" + Harness.FreePort();
			h.Build();
			Assert.True(Harness.Until(() => Harness.TextOf("BoxPanel/text_Box") == "The gate is down for upkeep. Please update the game."));
			// Five refused requests are logged before the notice box appears.
			Assert.Equal(5, Engine.Log.Count(l => l.Contains("[NORMAL]") && l.Contains("Connection refused")));
			// No 2: call means the SDK login is never reached while the gate is down.
			Assert.DoesNotContain("2:", NativeSdk.calls);
			Harness.Click("BoxPanel/btn_Confirm");
			Assert.Contains("Application.OpenURL http://127.0.0.1:8650/update", Engine.Log);
			Assert.False(Engine.quit);
		}
	}
}
