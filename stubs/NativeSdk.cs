// Stand-in for the native SDK behind the Android bridge (a sign-in and billing service, not rebuilt).
// SdkEnterFun(id, info) reaches it; its answers go back like UnitySendMessage: queued, then sent on
// the main thread to the GlobalManager. Billing answers unpaid unless a test's own call sets paid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeSdk : AndroidJavaObject
{
	public static readonly NativeSdk activity = new NativeSdk();
	//the account the login answers with
	public static string userId = "1001";
	public static bool paid;
	//every call received, as "id:info"
	public static readonly List<string> calls = new List<string>();

	public override void CallStatic(string methodName, params object[] args)
	{
		if (methodName != "SdkEnterFun")
		{
			return;
		}
		int id = (int)args[0];
		string info = (string)args[1];
		lock (calls)
		{
			calls.Add(id + ":" + info);
		}
		switch (id)
		{
			case 2:
				Answer("LoginSuccess", "{\"Info\":[\"" + userId + "\",\"" + Guid.NewGuid().ToString("N") + "\",\"0\"]}");
				break;
			case 5:
				Answer("GetProductsInfo_CallBack", "{\"Info\":[\"gem_60\",\"gem_300\"]}");
				break;
			case 6:
				Answer(paid ? "BuyProductsSuccess_CallBack" : "BuyProductsFail_CallBack", null);
				break;
			case 8:
				Answer("SetRoleInfo_CallBack", info);
				break;
			case 9:
				Answer("ReceiveChat", info);
				break;
		}
	}

	static void Answer(string method, string info)
	{
		Engine.Post(() => GameObject.Find("GlobalManager(Clone)").SendMessage(method, info));
	}
}
