/*
 * Logs each message prefixed by its level, as "[SOCKET] text".
 */
using UnityEngine;

/// <summary>
/// 日志输出，写到UnityEngine.Debug.Log
/// </summary>
public class DebugText
{
	public static void Log(string info, DebugLevel level = DebugLevel.NORMAL)
	{
		Debug.Log("[" + level + "] " + info);
	}
}
