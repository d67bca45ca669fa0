/*
 * Runs a singleton loading screen whose bar moves smoothly toward a target set by the current
 * startup stage. While the screen is visible, Update slowly raises the target during INIT_UI_ING
 * and, during START_GAME_ING, waits for a full bar before moving StartUp on to SHOW_GAME. Each
 * frame it then refreshes the percentage text, the bar fill with its moving marker, and the
 * cycling dots. StartLoading shows the screen and removes the creation and login panels.
 * LateUpdate keeps the screen on top while isForward is set.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 加载界面（单例）
/// </summary>
public class LoadingPlane : MonoBehaviour {
    /// <summary>
    /// Bar units per second, so an empty bar takes about 3.3 seconds to fill.
    /// </summary>
    private const float PROGRESS_SPEED          = 0.3f;            // 进度条速度
    private const int   POINT_MAX_SUM           = 3;               // 加载小数点
    private const float POINT_TIME_LIMIT        = 0.5f;             // 小数点运动时间
    /// <summary>
    /// During INIT_UI_ING the target rises by 0.001 at each of these intervals, which is about 0.01
    /// per second.
    /// </summary>
    private const float INIT_UI_RATE            = 0.1f;             // 初始化UI等待时间

    public static LoadingPlane self;                                // 单例
    public GameObject loadingPlaneObj;                              // 加载界面object
    public GameObject progressBoxObj;                               // 进度条框object
    public Text loadingInfoText;                                    // 加载文字
    public Text loadingText;                                        // 加载文字
    public Image loadingProgress;                                   // 进度条
    public Image bgImg;                                             // 背景图片
    public Transform loadingPointTra;                               // 移动小点
    public Transform leftTra;                                       // 进度条框左侧坐标
    public Transform rightTra;                                      // 进度条框右侧坐标
    public AudioSource loginSou;                                    // 登录声音

    private StartupStatus status;                                   // 加载状态
    private bool isForward = true;                                  // 是否向前
    /// <summary>
    /// Set to 0.2 in Awake. The target for stage index n is (n + 1) * 0.2, so indices 0 to 3 give
    /// 0.2, 0.4, 0.6 and 0.8, and START_GAME alone jumps to 1.0.
    /// </summary>
    private float loadingAddition;                                  // 加载百分比值
    private float targetProgress;                                   // 目标进度
    private float currentProgress;                                  // 当前进度
    private int currentIndex;                                       // 当前加载到
    private LoadingPointStruct pointInfo;                           // 参数
    private InitUiStruct initUiStruct;
    private string loadingInfoStr;                                  // 加载内容

    /// <summary>
    /// 加载点信息
    /// </summary>
    public struct LoadingPointStruct
    {
        public int loadingSum;                                      // 加载点个数
        public float time;                                          // 时间
    }

    public struct InitUiStruct
    {
        public float lastTime;                                      // 上次执行时间
    }

    void Awake()
    {
        self = this;
        // 加载数量
        loadingAddition = 0.2f;
    }

    void Update()
    {
        if (loadingPlaneObj.activeInHierarchy)
        {
            switch (status)
            {
                case StartupStatus.INIT_UI_ING:
                    // This uses real time since startup, so time scale does not affect it. The
                    // 0.99 cap means this stage can never complete the bar by itself.
                    if (Time.realtimeSinceStartup - initUiStruct.lastTime >= INIT_UI_RATE)
                    {
                        initUiStruct.lastTime = Time.realtimeSinceStartup;
                        targetProgress += 0.001f;
                        if (targetProgress >= 0.99f)
                        {
                            targetProgress = 0.99f;
                        }
                    }
                    break;
                //是否加载完成
                case StartupStatus.START_GAME_ING:
                    // currentProgress reaches 1 only after START_GAME has set the target to 1.0.
                    if (currentProgress >= 1)
                    {
                        //开始切场景
                        StartUp.SetStartupStatus(StartupStatus.SHOW_GAME);
                    }
                    break;
                default:
                    break;
            }

            SetLoadingText();
            SetLoadingProgress();
            SetLoadingPoint();
        }
    }

    void LateUpdate()
    {
        if (loadingPlaneObj.activeInHierarchy && isForward)
        {
            // Runs after the frame's Update calls, so a panel raised during that frame, such as
            // BoxPlane, is pushed back under the loading screen. SetForward(false) lets other
            // panels stay above it.
            loadingPlaneObj.transform.SetAsLastSibling();
        }
    }

    public static void SetLoadingStatus(StartupStatus status)
    {
        self.SetStatusInfo(status);
    }

    public static void StartLoading(StartupStatus status)
    {
        self.ShowLoadingPlane(status);
    }

    public static void PlayLoginSou()
    {
        self.loginSou.volume = ToolText.GetSoundVolume();
        self.loginSou.Play();
    }

    private void ShowLoadingPlane(StartupStatus status)
    {
        // The screen is shown and the old panels are removed before StartUp changes status.
        loadingPlaneObj.SetActive(true);
        PlayLoginSou();
        FoundPlane.DestroySelf();
        LoginPlane.DestroySelf();
        StartUp.SetStartupStatus(status);
    }

    /// <summary>
    /// 设置当前状态
    /// </summary>
    /// <param name="_status"></param>
    private void SetStatusInfo(StartupStatus _status)
    {
        // The status is stored for the switch in Update. Statuses not listed below leave the
        // target unchanged.
        status = _status;
        switch (status)
        {
            case StartupStatus.GET_SERVER_STATUS:
                SetLoadingIndex(0);
                break;
            case StartupStatus.CHECK_ASSETS_UPDATE:
                SetLoadingIndex(1);
                break;
            case StartupStatus.DOWNLOAD_ASSETS:
                SetLoadingIndex(2);
                break;
            case StartupStatus.ADD_LUA:
                SetLoadingIndex(3);
                break;
            case StartupStatus.START_GAME:
                targetProgress = 1.0f;
                break;
        }
    }

    private void SetLoadingText()
    {
        // The percentage is truncated from the fill, so 0.999 shows 99%.
        int progress = (int)(loadingProgress.fillAmount * 100);
        loadingInfoText.text = loadingInfoStr + progress + "%";
    }

    private void SetLoadingIndex(int index)
    {
        currentIndex = index;
        targetProgress = (currentIndex + 1) * loadingAddition;
        // The stage index is also used as the text key.
        loadingInfoStr = TextManager.GetText(currentIndex);
    }

    /// <summary>
    /// 设置提示信息刷新
    /// </summary>
    /// <param name="_loadingInfoStr"></param>
    public static void SetLoadingText(string _loadingInfoStr)
    {
        if (self != null)
        {
            self.loadingInfoStr = _loadingInfoStr;
        }
    }

    public static void SetLoadingOtherText(string otherInfoStr)
    {
        if (self != null)
        {
            // The current stage's text comes first, followed by the extra text.
            string loadingInfoStr = TextManager.GetText(self.currentIndex) + otherInfoStr;
            SetLoadingText(loadingInfoStr);
        }
    }

    private void SetCurrentProgress(float progress)
    {
        loadingProgress.fillAmount = progress;
        Vector3 tmPos = loadingPointTra.position;
        // The marker follows the fill in a straight line, so a fill of 0.5 puts it halfway between
        // leftTra and rightTra.
        tmPos.x = Mathf.Lerp(leftTra.position.x, rightTra.position.x, loadingProgress.fillAmount);
        loadingPointTra.position = tmPos;
        loadingPointTra.gameObject.SetActive(true);
    }

    private void SetLoadingProgress()
    {
        // 当前进度小于目标进度
        if (targetProgress > currentProgress)
        {
            // Uses scaled deltaTime and clamps at the target, so the bar never overshoots and
            // never moves backward if the target drops. At 60 fps each frame adds 0.005, so going
            // from 0.2 to 0.4 takes about 0.67 seconds.
            currentProgress += Time.deltaTime * PROGRESS_SPEED;
            if (currentProgress > targetProgress)
            {
                currentProgress = targetProgress;
            }
            SetCurrentProgress(currentProgress);
        }
    }

    private void SetLoadingPoint()
    {
        // Every 0.5 seconds the dot count cycles 1, 2, 3, 1 and is appended to text key 4.
        if (Time.realtimeSinceStartup - pointInfo.time < POINT_TIME_LIMIT)
        {
            return;
        }
        pointInfo.time = Time.realtimeSinceStartup;
        pointInfo.loadingSum++;
        if (pointInfo.loadingSum > POINT_MAX_SUM)
        {
            pointInfo.loadingSum = 1;
        }
        string str = string.Empty;
        for (int i = 0; i < pointInfo.loadingSum; i++)
        {
            str += ".";
        }
        loadingText.text = TextManager.GetText(4) + str;
    }

    public static void SetForward(bool _isForward)
    {
        if (self != null)
        {
            self.isForward = _isForward;
        }
    }

    public static void DestroySelf()
    {
        if (self != null)
        {
            // Both textures are unloaded before the screen object and this component are
            // destroyed.
            Resources.UnloadAsset(self.bgImg.mainTexture);
            Resources.UnloadAsset(self.bgImg.sprite);
            Destroy(self.loadingPlaneObj);
            Destroy(self);
        }
    }
}
