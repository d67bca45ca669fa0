/// <summary>
/// 日志类别
/// </summary>
public enum DebugLevel
{
	NORMAL,
	ERROR,
	ASSET,
	SOCKET,
	SHORT_SOCKET
}
