/*
 * Shows one shared modal dialog: a static call sets the message, picks either a two-button choice
 * layout or a single confirm layout, stores an optional callback and raises the panel above its
 * siblings. ClickOk hides the panel and runs that callback once. Every static entry point goes
 * through self, so Awake must have run before any of them is called.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// 交互框脚本
/// </summary>
public class BoxPlane : MonoBehaviour {

    public static BoxPlane self;
    
    public GameObject boxPlaneObj;
    public GameObject trueObj;
    public GameObject falseObj;
    public GameObject ConfirmObj;
    public Text boxText;

    private Action callBackAction;

    void Awake()
    {
        self = this;
    }

    public void ClickOk()
    {
        boxPlaneObj.SetActive(false);
        if (callBackAction != null)
        {
            callBackAction();
            // The callback is cleared after it runs, so a later ClickOk without a fresh open does
            // not run it a second time.
            callBackAction = null;
        }
    }

    public static void OpenSelectPlane(string _text, Action _callBackAction = null)
    {
        OpenPlane(_text, false, _callBackAction);
    }

    public static void OpenInfoPlane(string _text, Action _callBackAction = null)
    {
        OpenPlane(_text, true, _callBackAction);
    }

    public static bool IsActive()
    {
        return self != null && self.boxPlaneObj != null && self.boxPlaneObj.activeInHierarchy;
    }

    static void OpenPlane(string _text, bool isInfoPlane, Action _callBackAction)
    {
        // Info mode shows only ConfirmObj, and select mode shows only trueObj and falseObj.
        self.trueObj.SetActive(!isInfoPlane);
        self.falseObj.SetActive(!isInfoPlane);
        self.ConfirmObj.SetActive(isInfoPlane);
        self.boxText.text = _text;
        self.callBackAction = _callBackAction;
        self.boxPlaneObj.SetActive(true);
        self.transform.SetAsLastSibling();
    }

    public static void DestroySelf()
    {
        if (self != null)
        {
            Destroy(self);
        }
    }
}
