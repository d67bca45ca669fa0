/*
 * Tests two parts outside the full login flow: AssetBundleManager loading bundles through
 * coroutines, and BoxPlane's info and select boxes. The bundle test skips the scene, so it sets
 * the data paths itself and hosts the coroutines on an empty component.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

public class PartsTests
{
	/// <summary>
	/// Only a MonoBehaviour can run coroutines, and this one adds nothing else.
	/// </summary>
	class CoroutineHost : MonoBehaviour
	{
	}

	[Fact]
	public void AssetBundleManagerLoadsTheDownloadedCopyKeepsAndUnloadsIt()
	{
		using (Harness h = new Harness(false))
		{
			// Without Build the paths are not set for the scene, so they are set here.
			Application.streamingAssetsPath = Path.Combine(Harness.Root, "Assets", "StreamingAssets");
			Application.persistentDataPath = h.dataPath;
			Directory.CreateDirectory(h.dataPath);
			// A Config bundle in the data folder holds text that tells it apart from the copy in
			// StreamingAssets.
			File.WriteAllText(Path.Combine(h.dataPath, "Config.unity3d"), "{\"Text\":[\"downloaded\"]}");
			CoroutineHost host = new GameObject("host").AddComponent<CoroutineHost>();

			host.StartCoroutine(AssetBundleManager.DownloadAssetBundle("Config", AssetBundleManager.AddAssetBundle));
			host.StartCoroutine(AssetBundleManager.DownloadAssetBundle("LoginPlane/FoundPlane", AssetBundleManager.AddAssetBundle));
			// The wait is only on the bundle started second.
			Assert.True(Harness.Until(() => AssetBundleManager.GetAssetBundle("LoginPlane/FoundPlane") != null));

			// The Config text is the one written above, so the downloaded copy is loaded in place
			// of the bundled one.
			Assert.Equal("{\"Text\":[\"downloaded\"]}", (AssetBundleManager.GetAssetBundle("Config").mainAsset as TextAsset).text);
			GameObject prefab = AssetBundleManager.GetAssetBundle("LoginPlane/FoundPlane").mainAsset as GameObject;
			Assert.NotNull(prefab.transform.FindChild("tex_BG/btn_Woman"));
			AssetBundleManager.UnloadAsset("Config");
			Assert.Null(AssetBundleManager.GetAssetBundle("Config"));
			// Unloading one bundle leaves the others loaded.
			Assert.NotNull(AssetBundleManager.GetAssetBundle("LoginPlane/FoundPlane"));
		}
	}

	[Fact]
	public void BoxPlaneInfoBoxRunsItsCallbackOnceAndSelectBoxCancels()
	{
		using (Harness h = new Harness())
		{
			int calls = 0;
			BoxPlane.OpenInfoPlane("hello", () => calls++);
			Assert.True(BoxPlane.IsActive());
			Assert.Equal("hello", Harness.TextOf("BoxPanel/text_Box"));
			// An info box shows only its confirm button, not the yes and no pair.
			Assert.Null(GameObject.Find("BoxPanel/btn_True"));
			Harness.Click("BoxPanel/btn_Confirm");
			// A second OK, called directly after the click, must not run the callback again.
			BoxPlane.self.ClickOk();
			Assert.Equal(1, calls);
			Assert.False(BoxPlane.IsActive());

			BoxPlane.OpenSelectPlane("sure?", () => calls++);
			Assert.Null(GameObject.Find("BoxPanel/btn_Confirm"));
			Assert.NotNull(GameObject.Find("BoxPanel/btn_True"));
			// The no button closes the select box without running its callback.
			Harness.Click("BoxPanel/btn_False");
			Assert.False(BoxPlane.IsActive());
			Assert.Equal(1, calls);
		}
	}
}
