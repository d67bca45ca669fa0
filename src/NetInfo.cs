/// <summary>
/// 网络信息：客户端版本、渠道、SDK账号和gate返回的服务器信息
/// </summary>
public class NetInfo
{
	/// <summary>
	/// The reported client version is the install version from Config, read when this class is
	/// first initialised.
	/// </summary>
	public static string Client_version = Config.APP_VERSION;
	//gate签名密钥（占位，与YOUR_APP_KEY相同，发布时替换）
	public static string GateSign = "YOUR_GATE_SIGN";
	//游戏服协议信息
	public static string Game_Protocol_Info = string.Empty;
	//聊天服协议信息
	public static string Chat_Protocol_Info = string.Empty;
	public static string Public_IP = string.Empty;

	/// <summary>
	/// These account values can be read anywhere but are written only through the Set methods
	/// below; each is an empty string until set.
	/// </summary>
	public static string Channel_id { get; private set; } = string.Empty;
	public static string User_id { get; private set; } = string.Empty;
	public static string Sid { get; private set; } = string.Empty;
	public static string IsGuest { get; private set; } = string.Empty;

	public static void SetChannelId(string channelId)
	{
		Channel_id = channelId;
	}

	public static void SetUserId(string userId)
	{
		User_id = userId;
	}

	public static void SetSid(string sid)
	{
		Sid = sid;
	}

	public static void SetIsGuest(string isGuest)
	{
		IsGuest = isGuest;
	}
}
