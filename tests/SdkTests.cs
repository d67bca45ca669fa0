/*
 * Checks the SdkManager bridge both ways: game calls are written to NativeSdk.calls as a number, a
 * colon and an argument, and the answers come back as globals set in the running Lua game. Most
 * tests log in and start Lua first; the AnySDK test instead builds the scene with that platform
 * and delivers the login itself.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SdkTests
{
	[Fact]
	public void GameSdkCallsReachTheBridgeAndItsAnswersReachLua()
	{
		using (Harness h = new Harness())
		{
			Assert.True(Harness.Until(Harness.LoggedIn));
			h.StartLua();
			// The six calls below are checked as the last six entries of NativeSdk.calls, so their
			// order matters.
			SdkManager.ReportInfo();
			SdkManager.GetProductInfo();
			SdkManager.ShowPayWeb("{\"Info\":[\"web\"]}");
			SdkManager.SetRoleInfo(77, 9);
			SdkManager.ConnectChat("world", "login", "join", "1700000000", "n1");
			SdkManager.CloseChat("world");
			Assert.True(Harness.Until(() => Harness.Lua("roleInfo") != null && Harness.Lua("products") != null && Harness.Lua("chat") != null));
			// The role info carries the selected server 2, the arguments 77 and 9, and version
			// 1.5.0.
			Assert.Equal("{\"Info\":[\"2\",\"77\",\"1.5.0\",\"9\"]}", Harness.Lua("roleInfo"));
			Assert.Equal("{\"Info\":[\"gem_60\",\"gem_300\"]}", Harness.Lua("products"));
			string chatInfo = "{\"Info\":[\"world\",\"login\",\"join\",\"1700000000\",\"n1\"]}";
			Assert.Equal(chatInfo, Harness.Lua("chat"));
			// SetRoleInfo forwards the same JSON that reached Lua, so the expected call is built
			// from it.
			Assert.Equal(new[] { "4:", "5:", "7:{\"Info\":[\"web\"]}", "8:" + Harness.Lua("roleInfo"), "9:" + chatInfo, "10:world" },
				NativeSdk.calls.GetRange(NativeSdk.calls.Count - 6, 6));
		}
	}

	[Fact]
	public void BuyingAnswersUnpaidToLua()
	{
		using (Harness h = new Harness())
		{
			h.StartLua();
			SdkManager.BuyProduct("{\"Info\":[\"gem_60\"]}");
			// Polling for a bool waits until Lua has been told the result of the purchase.
			Assert.True(Harness.Until(() => Harness.Lua("bought") is bool));
			Assert.False((bool)Harness.Lua("bought"));
			Assert.Contains("6:{\"Info\":[\"gem_60\"]}", NativeSdk.calls);
		}
	}

	[Fact]
	public void AnySdkDoesNotLogInByItselfAndItsSignedLoginFillsTheLists()
	{
		using (Harness h = new Harness(false))
		{
			Config.sdk = SdkPlatform.ANYSDK;
			h.Build();
			// Waits for this log line, then runs half a second more to show that no SDK call and
			// no login happen on their own.
			Assert.True(Harness.Until(() => Engine.Log.Contains("[NORMAL] 0")));
			Engine.Run(0.5f);
			Assert.Empty(NativeSdk.calls);
			Assert.False(Harness.LoggedIn());
			// The login answer is delivered by message to the GlobalManager object, which leads to
			// the same server lists as an SDK login.
			GameObject.Find("GlobalManager(Clone)").SendMessage("LoginSuccess", "{\"Info\":[\"1001\",\"sid\",\"0\"]}");
			Assert.True(Harness.Until(Harness.LoggedIn));
			Assert.Equal("Rowan", Harness.TextOf("PlayServerList/Content/ServerList2/text_RoleInfo"));
		}
	}

	[Fact]
	public void LuaCallsInputDetectByItsClassName()
	{
		using (Harness h = new Harness())
		{
			h.StartLua();
			// The two calls return as a pair of results, one for each name tested.
			object[] results = SdkManager.self.GetComponent<LuaManager>().luaState.DoString(
				"return InputDetect.IsMatchGuildDemand('Guild7'), InputDetect.IsMatchGuildDemand('no spaces!')");
			Assert.Equal(new object[] { true, false }, results);
		}
	}
}
