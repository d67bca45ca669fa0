// Stand-in for SLua's attribute that marks a class for Lua; LuaManager exposes the marked classes.
namespace SLua
{
	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class CustomLuaClassAttribute : System.Attribute
	{
	}
}
