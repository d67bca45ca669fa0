/*
 * Runs the character creation screen. InitPlane downloads the panel prefab from an asset bundle in
 * a coroutine, instantiates it under this object, and wires the start button, the random-name
 * button and the two sex toggles. A valid name is passed to StartUp with the chosen sex, and the
 * startup status is advanced. Name pools come from comma-separated text through the static Init
 * methods and are combined at random. canClick blocks repeated submits until ShowNameExistInfo
 * turns it back on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FoundPlane : MonoBehaviour {
    private const string FOUND_PLANE_PATH = "LoginPlane/FoundPlane";
    public static FoundPlane self;
    public SkeletonDataAsset[] roleSkeletonArr;

    private SkeletonAnimation roleAnim;
    private Toggle[] sexToggleArr;
    private GameObject planeObj;
    private static string[] adjectiveNameArr;
    private static string[] suffixNameArr;
    private InputField inputField;

    private bool canClick = true;

    void Awake()
    {
        self = this;
    }

    #region Button Event
    void StartGame()
    {
        // Every space is removed, inner ones as well, and the result is written back into the
        // field, so " a b " becomes "ab". A name made only of spaces therefore counts as empty.
        inputField.text = inputField.text.Replace(" ", string.Empty);
        if (inputField.text == string.Empty)
        {
            BoxPlane.OpenInfoPlane(TextManager.GetText(20));
        }
        else if(canClick)
        {
            if (TextManager.IsPass(inputField.text))
            {
                // Clicking is locked before the request goes out, so later presses do nothing
                // until SetClick(true) runs, as ShowNameExistInfo does.
                SetClick(false);
                StartUp.SetServerRoleName(inputField.text);
                StartUp.SetStartupStatus(StartupStatus.GET_SERVER_STATUS);
            }
            else
            {
                BoxPlane.OpenInfoPlane(TextManager.GetText(22));
            }
        }
    }

    /// <summary>
    /// 初始化形容词名称
    /// </summary>
    /// <param name="textInfo"></param>
    public static void InitAdjectiveName(string textInfo)
    {
        // A plain comma split: "a,b" gives two entries, and an empty string gives one empty entry.
        adjectiveNameArr = textInfo.Split(',');
    }

    /// <summary>
    /// 初始化后缀名称
    /// </summary>
    /// <param name="textInfo"></param>
    public static void InitSuffixName(string textInfo)
    {
        suffixNameArr = textInfo.Split(',');
    }

    /// <summary>
    /// 随机名称
    /// </summary>
    /// <returns></returns>
    public static string GetRandomName()
    {
        // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
        // Length-1. Both Init methods must have run first.
        string adjectiveName = adjectiveNameArr[Random.Range(0, adjectiveNameArr.Length)];
        string suffixName = suffixNameArr[Random.Range(0, suffixNameArr.Length)];
        return adjectiveName + suffixName;
    }

    void RandomName()
    {
        inputField.text = GetRandomName();
    }

    void ChangeRoleSex(bool isOn)
    {
        // Both toggles send their change events here, and the off event is ignored. The loop uses
        // the first toggle that is on.
        if (isOn)
        {
            for (int i = 0; i < sexToggleArr.Length; i++)
            {
                if (sexToggleArr[i].isOn)
                {
                    // Mathf.Abs(i - 1) swaps the index, so toggle 0 (Man) gives 1 and toggle 1
                    // (Woman) gives 0. That one value picks the skeleton asset and is also the sex
                    // sent to StartUp, so roleSkeletonArr needs at least two entries.
                    int index = Mathf.Abs(i - 1);
                    roleAnim.skeletonDataAsset = roleSkeletonArr[index];
                    roleAnim.Reset();
                    StartUp.SetServerSex(index);
                    break;
                }
            }
        }
    }
    #endregion

    #region Function
    /// <summary>
    /// 初始化界面
    /// </summary>
    public static void InitPlane()
    {
        self.StartCoroutine(self.CreatePlaneIE());
    }

    /// <summary>
    /// 创建界面
    /// </summary>
    /// <returns></returns>
    IEnumerator CreatePlaneIE()
    {
        // The coroutine waits for the download callback to register the bundle, and only then
        // reads it back under the same path.
        yield return StartCoroutine(AssetBundleManager.DownloadAssetBundle(FOUND_PLANE_PATH, AssetBundleManager.AddAssetBundle));
        InitPlaneData(Instantiate(AssetBundleManager.GetAssetBundle(FOUND_PLANE_PATH).mainAsset) as GameObject);
    }

    /// <summary>
    /// 初始化界面数据
    /// </summary>
    /// <param name="obj"></param>
    void InitPlaneData(GameObject obj)
    {
        //Init plane obj
        planeObj = obj;
        planeObj.transform.SetParent(transform);
        planeObj.transform.localScale = Vector3.one;
        planeObj.transform.localPosition = new Vector3(0, 0, 50);

        RectTransform rt = planeObj.GetComponent<RectTransform>();
        // Zero offsets put the panel's edges exactly on its anchors.
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        rt.SetAsLastSibling();

        //Init start game
        Button startBtn = planeObj.transform.FindChild("btn_StartGame").GetComponent<Button>();
        startBtn.onClick.AddListener(StartGame);

        //初始化名称信息
        inputField = planeObj.transform.FindChild("tex_BG/InputField").GetComponent<InputField>();
        Button randomBtn = inputField.transform.FindChild("btn_RandomName").GetComponent<Button>();
        randomBtn.onClick.AddListener(RandomName);

        roleAnim = planeObj.transform.FindChild("tex_BG/tex_Toggle/anim_Role").GetComponent<SkeletonAnimation>();

        sexToggleArr = new Toggle[2];
        //Man
        sexToggleArr[0] = planeObj.transform.FindChild("tex_BG/btn_Man").GetComponent<Toggle>();
        //Woman
        sexToggleArr[1] = planeObj.transform.FindChild("tex_BG/btn_Woman").GetComponent<Toggle>();

        foreach(Toggle toggle in sexToggleArr)
        {
            toggle.onValueChanged.AddListener(ChangeRoleSex);
        }
        // Applies whichever toggle starts out on, so the preview and the sex held by StartUp are
        // set before any input. If neither toggle is on, nothing changes.
        ChangeRoleSex(true);
    }

    public static bool HasPlaneActive()
    {
        // Becomes true once InitPlaneData has stored the instance. self must exist.
        return self.planeObj != null;
    }

    public static void SetClick(bool _canClick)
    {
        if (self != null)
        {
            self.canClick = _canClick;
        }
    }

    public static void ShowNameExistInfo()
    {
        // Unlocks the submit that StartGame locked, so the player can enter another name.
        SetClick(true);
        BoxPlane.OpenInfoPlane(TextManager.GetText(21));
    }

    public static void DestroySelf()
    {
        if (self != null)
        {
            // Unloads the bundle, then destroys the instantiated panel and then this component.
            AssetBundleManager.UnloadAsset(FOUND_PLANE_PATH);
            Destroy(self.planeObj);
            Destroy(self);
        }
    }
    #endregion
}
