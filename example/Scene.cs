// The host's part of the start scene, built in code as a Unity scene would hold it: every object is
// inactive until its fields are wired, then the roots are activated (Awake runs then).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
	public static void Build(string streamingAssetsPath, string persistentDataPath)
	{
		// Set first so anything reading the data folders during Awake, such as
		// ToolText.GetDataPath, already sees the host's folders.
		Application.streamingAssetsPath = streamingAssetsPath;
		Application.persistentDataPath = persistentDataPath;

		// The canvas is a root, so Make leaves it inactive; its tag and reference resolution are
		// set while nothing has woken yet.
		GameObject canvas = Make("Canvas", null, typeof(CanvasScaler));
		canvas.tag = "Canvas";
		canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1280, 720);
		Make("LoginPlane", canvas, typeof(LoginPlane));
		FoundPlane foundPlane = Make("FoundPlane", canvas, typeof(FoundPlane)).GetComponent<FoundPlane>();
		foundPlane.roleSkeletonArr = new SkeletonDataAsset[] { new SkeletonDataAsset { name = "WomanSkeleton" }, new SkeletonDataAsset { name = "ManSkeleton" } };

		LoadingPlane loadingPlane = Make("LoadingPlane", canvas, typeof(LoadingPlane)).GetComponent<LoadingPlane>();
		// A child is not made inactive by Make, so the panel is switched off here to start hidden
		// after the canvas is activated; its children stay hidden with it.
		GameObject loadingPanel = Make("LoadingPanel", loadingPlane.gameObject, typeof(Image));
		loadingPanel.SetActive(false);
		loadingPlane.loadingPlaneObj = loadingPanel;
		loadingPlane.bgImg = loadingPanel.GetComponent<Image>();
		loadingPlane.progressBoxObj = Make("ProgressBox", loadingPanel, typeof(Image));
		loadingPlane.loadingInfoText = Make("text_LoadingInfo", loadingPanel, typeof(Text)).GetComponent<Text>();
		loadingPlane.loadingText = Make("text_Loading", loadingPanel, typeof(Text)).GetComponent<Text>();
		loadingPlane.loadingProgress = Make("img_Progress", loadingPlane.progressBoxObj, typeof(Image)).GetComponent<Image>();
		loadingPlane.loadingProgress.fillAmount = 0f;
		// Left and Right sit 400 units to each side of the progress box's centre, 800 apart, while
		// the bar itself starts empty.
		loadingPlane.leftTra = Make("Left", loadingPlane.progressBoxObj).transform;
		loadingPlane.leftTra.localPosition = new Vector3(-400, 0, 0);
		loadingPlane.rightTra = Make("Right", loadingPlane.progressBoxObj).transform;
		loadingPlane.rightTra.localPosition = new Vector3(400, 0, 0);
		loadingPlane.loadingPointTra = Make("img_Point", loadingPlane.progressBoxObj, typeof(Image)).transform;
		loadingPlane.loginSou = Make("sou_LoginBGM", loadingPanel, typeof(AudioSource)).GetComponent<AudioSource>();

		BoxPlane boxPlane = Make("BoxPlane", canvas, typeof(BoxPlane)).GetComponent<BoxPlane>();
		GameObject boxPanel = Make("BoxPanel", boxPlane.gameObject, typeof(Image));
		// The message box panel starts hidden in the same way as the loading panel.
		boxPanel.SetActive(false);
		boxPlane.boxPlaneObj = boxPanel;
		boxPlane.boxText = Make("text_Box", boxPanel, typeof(Text)).GetComponent<Text>();
		boxPlane.trueObj = Make("btn_True", boxPanel, typeof(Button));
		// OK and Confirm both run ClickOk, while False only hides the panel and calls no BoxPlane
		// method.
		boxPlane.trueObj.GetComponent<Button>().onClick.AddListener(boxPlane.ClickOk);
		boxPlane.falseObj = Make("btn_False", boxPanel, typeof(Button));
		boxPlane.falseObj.GetComponent<Button>().onClick.AddListener(() => boxPanel.SetActive(false));
		boxPlane.ConfirmObj = Make("btn_Confirm", boxPanel, typeof(Button));
		boxPlane.ConfirmObj.GetComponent<Button>().onClick.AddListener(boxPlane.ClickOk);

		// StartUp is a second root, kept inactive like the canvas until the two SetActive calls at
		// the end of Build.
		GameObject startUp = Make("StartUp", null, typeof(StartUp));
		Make("BG", startUp, typeof(Image));
		//the GlobalManager prefab, loaded like a bundle's
		startUp.GetComponent<StartUp>().globalManagerObj = AssetBundle.CreateFromMemoryImmediate(
			Encoding.UTF8.GetBytes("prefab\nGlobalManager SdkManager NetTransport")).mainAsset as GameObject;

		// Order matters: the canvas and its planes wake before StartUp's components do.
		canvas.SetActive(true);
		startUp.SetActive(true);
	}

	//a root is made inactive before anything is added to it; a child under its (inactive) parent
	static GameObject Make(string name, GameObject parent, params Type[] types)
	{
		GameObject obj = new GameObject(name);
		// Only a root is switched off; a child stays active itself and is held inactive only by
		// its parent, which is why hidden panels need their own SetActive(false).
		if (parent == null)
		{
			obj.SetActive(false);
		}
		else
		{
			obj.transform.SetParent(parent.transform);
		}
		// Components are added while the root is still inactive, so their Awake waits for the
		// root's activation at the end of Build.
		foreach (Type type in types)
		{
			obj.AddComponent(type);
		}
		return obj;
	}
}
