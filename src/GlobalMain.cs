/*
 * Forwards calls from C# into the Lua game: each static method calls the Lua global of the same
 * name through the LuaManager on the same object as the instance stored by Awake. A call is
 * dropped silently when no instance has woken, the object has no LuaManager, or the global is not
 * a function.
 */
using UnityEngine;
using NLua;

/// <summary>
/// C#到Lua游戏的入口：每个静态方法调用同名的Lua全局函数（LuaManager在同一物体上启动Lua后）
/// </summary>
public class GlobalMain : MonoBehaviour
{
	private static GlobalMain self;

	void Awake()
	{
		self = this;
	}

	private static void CallLua(string functionName, params object[] args)
	{
		if (self == null)
		{
			return;
		}
		LuaManager luaManager = self.GetComponent<LuaManager>();
		LuaFunction function = luaManager == null ? null : luaManager.luaState[functionName] as LuaFunction;
		if (function != null)
		{
			function.Call(args);
		}
	}

	public static void ShowGamePlane()
	{
		CallLua("ShowGamePlane");
	}

	public static void SocketError(int errorId, string errorInfo)
	{
		CallLua("SocketError", errorId, errorInfo);
	}

	public static void ReceiveChat(string infoStr)
	{
		CallLua("ReceiveChat", infoStr);
	}

	public static void SetRoleInfo_CallBack(string infoStr)
	{
		CallLua("SetRoleInfo_CallBack", infoStr);
	}

	public static void GetProductsInfo_CallBack(string infoStr)
	{
		CallLua("GetProductsInfo_CallBack", infoStr);
	}

	public static void BuyProductsSuccess_CallBack()
	{
		CallLua("BuyProductsSuccess_CallBack");
	}

	public static void BuyProductsFail_CallBack()
	{
		CallLua("BuyProductsFail_CallBack");
	}
}
