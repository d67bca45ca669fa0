/// <summary>
/// SDK平台，由Config.sdk选择
/// </summary>
public enum SdkPlatform
{
	MELVOFEN,
	ANYSDK
}
