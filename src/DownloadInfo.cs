/// <summary>
/// Holds an asset name and length; GetCurrentLen scales that length by progress.
/// </summary>
public class DownloadInfo
{
	public string assetName;
	public int len;

	public DownloadInfo (string _assetName,int _len)
	{
		assetName = _assetName;
		len = _len;
	}

	public float GetCurrentLen (float progress)
	{
		return len * progress;
	}
}
