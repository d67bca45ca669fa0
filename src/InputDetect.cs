/*
 * Checks that input is non-empty and made only of ASCII letters, digits and characters in one CJK
 * range, for Lua callers.
 */
using UnityEngine;
using SLua;
using System.Text.RegularExpressions;
[CustomLuaClass]
public class InputDetect :  MonoBehaviour 
{
	private static string regexStr = "^[A-Za-z0-9一-龥]+$";

	public static bool IsMatchGuildDemand(string inputText)
	{
		bool ret = false;
		Regex regex = new Regex(regexStr);
		//判断是否符合正则
		if(regex.IsMatch(inputText))
		{
			ret = true;
		}
		return ret;
	}
	
}
