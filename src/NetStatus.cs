/// <summary>
/// 连接状态
/// </summary>
public enum NetStatus
{
	NONE,
	CONNECTED,
	TIME_OUT,
	CLOSE_CONNECT,
	STOP
}
