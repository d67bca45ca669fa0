// Stand-in for the Spine runtime: the skeleton data asset and the animation component that
// FoundPlane swaps; Reset records the asset it was reset with.
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
}

public class SkeletonAnimation : MonoBehaviour
{
	public SkeletonDataAsset skeletonDataAsset;
	public SkeletonDataAsset shownAsset;

	public void Reset()
	{
		shownAsset = skeletonDataAsset;
	}
}
