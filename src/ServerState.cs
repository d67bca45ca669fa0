/// <summary>
/// 服务器状态（gate以数字发送）
/// </summary>
public enum ServerState
{
	NOMAL = 0,
	HOT = 1,
	NEW = 2
}
