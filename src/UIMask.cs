/*
 * Drives a loading-screen form: a background image sized natively or stretched, a pulsing rotating
 * icon, animated dots after the localized loading text, and random hints from string-table entries
 * whose key starts with GameHint. Start launches the icon, dot and hint loops; the icon and hint
 * loops reschedule only while Game.UI still returns a UIMask. Show pushes the form on the input
 * stack and Close pops it, so the two must be paired.
 */
using Fenratro;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Controller;
using Fenratro.Utility;
using DG.Tweening;
using Fenratro.GameInput;
using UniRx.Async;

public class UIMask : UIForm
{
    [SerializeField]
    private Image BackgroundImage;
    [SerializeField]
    private Text prefab;
    [SerializeField]
    Transform panel;
    [SerializeField]
    private Text hintText;
    [SerializeField]
    private Image loadingImage;
    [SerializeField]
    private Text loadingText;

    /// <summary>
    /// Given in seconds; converted to milliseconds before it is passed to UniTask.Delay.
    /// </summary>
    [DisplayName("提示文字更換秒數")]
    [SerializeField]
    private int hintChangeTime;

    StringTableController StringTable;
    List<string> hintList;
    private const string hintLabel = "GameHint";

    private Sprite sprite;

    private bool showHintText = true;
    private bool showLoadingEffect = true;
    private bool canClose;

    public event System.Action OnClosed;

    protected override void Awake()
    {
        base.Awake();
        StringTable = new StringTableController();
        hintList = new List<string>();
        // Keeps only the values, in data order, of entries whose key begins with GameHint; every
        // later hint pick draws from this list.
        hintList = Game.Data.Get<Fenratro.Data.StringTableItem>()
            .Where(str => str.Key.StartsWith(hintLabel))
            .Select(st => st.Value.StringValue).ToList();
    }

    protected override void Start()
    {
        base.Start();
        PlayLoadingEffect();
        var temp = hintList.Random();
        SetHintText(temp);
    }


    public override void Show()
    {
        Game.Input.Push(this);

        base.Show();

        SetInput(1, BackgroundImage.GetComponent<UIInputSelectable>());
    }

    //將InputStack原重設為初始值
    public override void Close()
    {
        // Popped before OnClosed runs, so handlers run after this form's input entry is popped.
        Game.Input.Pop(this);
        OnClosed?.Invoke();
        base.Close();
    }

    #region Style

    //Image
    ///<param name="canClose">是否可以按按鈕關閉</param>
    ///<param name="hintText">是否要顯示提示字</param>
    ///<param name="loadingEffect">是否要顯示讀取中訊息</param>
    public void SetImage(Sprite sprite, bool fullScreen = false, bool canClose = false, bool hintText = true, bool loadingEffect = true)
    {
        // Start's calls read showHintText and showLoadingEffect, so these flags shape the first
        // display only when SetImage runs before Start; each later hint cycle rereads
        // showHintText.
        this.sprite = sprite;
        this.canClose = canClose;
        showHintText = hintText;
        showLoadingEffect = loadingEffect;
        if (sprite != null)
        {
            BackgroundImage.sprite = sprite;
            BackgroundImage.color = Color.white;
        }
        else
        {
            // With no sprite the background turns opaque black, and FullScreen then takes its
            // stretch branch because sprite is now null.
            Clear(false);
        }
        FullScreen(fullScreen);

    }

    public void SetText(string text)
    {
        if (prefab == null || panel == null)
        {
            return;
        }
        // Each call adds another clone under panel, activated explicitly so it shows even if the
        // prefab asset is inactive.
        var go = Instantiate(prefab, panel);
        go.gameObject.SetActive(true);
        go.text = text;
    }

    private void Clear(bool transparent)
    {
        sprite = null;
        BackgroundImage.sprite = sprite;
        if (transparent)
        {
            BackgroundImage.color = Color.clear;
        }
        else
        {
            BackgroundImage.color = Color.black;
        }
    }

    private void FullScreen(bool fullScreen)
    {
        // Windowed mode shows the sprite at its pixel size pinned to the parent's center;
        // otherwise the anchors span the parent and zero sizeDelta and position make it fill the
        // parent exactly.
        if (!fullScreen && sprite != null)
        {
            BackgroundImage.sprite = sprite;
            BackgroundImage.SetNativeSize();
            BackgroundImage.rectTransform.anchorMin = Vector2.one * 0.5f;
            BackgroundImage.rectTransform.anchorMax = Vector2.one * 0.5f;
        }
        else
        {
            BackgroundImage.rectTransform.anchorMin = Vector2.zero;
            BackgroundImage.rectTransform.anchorMax = Vector2.one;
            BackgroundImage.rectTransform.sizeDelta = Vector2.zero;
            BackgroundImage.rectTransform.anchoredPosition = Vector2.zero;
        }
    }

    //SetHintText
    public async void SetHintText(string str)
    {
        if (hintText == null)
        {
            return;
        }
        // Returning before the delay ends the hint loop, so disabling hints stops the cycle.
        if (!showHintText)
        {
            hintText.gameObject.SetActive(false);
            return;
        }
        if (str.IsNullOrEmpty())
        {
            hintText.gameObject.SetActive(false);
        }
        else
        {
            hintText.text = str;
            hintText.gameObject.SetActive(true);
        }

        //定時換一次文字
        await UniTask.Delay(hintChangeTime * 1000);

        
        // After hintChangeTime seconds (5 becomes a 5000 ms delay) each round picks a random hint,
        // turns <br> into line breaks and calls itself.
        if (Game.UI.Get<UIMask>())
        {
            //亂數
            str = hintList.Random();
            //替換換行
            str = ReplaceMsg(str);
            SetHintText(str);
        }
    }

    //讀取中動畫
    public void PlayLoadingEffect()
    {
        if (!showLoadingEffect)
        {
            loadingImage.transform.parent.gameObject.SetActive(false);
            return;
        }
        loadingImage.transform.parent.gameObject.SetActive(true);
        if (loadingText != null)
        {
            step = 1;
            loadingText.text = StringTable["Loading"];
            StartCoroutine(PlayTextEffect(StringTable["Loading"]));
        }

        PlayEffect();      
    }

    //Image旋轉縮放效果
    async void PlayEffect()
    {
        await UniTask.DelayFrame(1);
        if (loadingImage == null)
        {
            return;
        }
        var s = DOTween.Sequence();
        var tween = loadingImage.transform.DOScale(0.7f, 0.2f);
        var tween1 = loadingImage.transform.DOScale(1, 0.3f);
        // Both targets come from the pose at build time, so a round turns the icon 45 degrees in
        // 0.2 s while shrinking to 0.7, then a further 45 in 0.3 s while growing back to 1,
        // accumulating 90 degrees per 0.5 s round.
        var angle = loadingImage.transform.localEulerAngles - new Vector3(0, 0, 45f);
        var tween2 = loadingImage.transform.DORotate(angle, 0.2f);
        var angle1 = loadingImage.transform.localEulerAngles - new Vector3(0, 0, 90f);
        var tween3 = loadingImage.transform.DORotate(angle1, 0.3f);

        // OnComplete builds the next round from the new angles while Game.UI still returns a
        // UIMask.
        s.SetAutoKill(true).OnComplete(()=> {
            if (Game.UI.Get<UIMask>())
            {
                PlayEffect();
            }
        })
            .Append(tween)
            .Join(tween2)
            .Append(tween1)
            .Join(tween3)
            .Play();
    }

    private int step = 1;
    //讀取文字點點效果
    IEnumerator PlayTextEffect(string normalText)
    {
        yield return new WaitForSeconds(0.5f);
        // Every 0.5 s: step 1 shows the bare text, steps 2 to 4 add one, two and three dots, then
        // step 4 resets, giving a two-second loop.
        if (step == 4)
        {
            loadingText.text = normalText;
            step = 1;
        }
        else
        {
            loadingText.text += ".";
            step += 1;
        }
        // Each pass starts a fresh coroutine instead of looping, so the chain runs until Unity
        // stops this component's coroutines.
        StartCoroutine(PlayTextEffect(normalText));
    }

    private string ReplaceMsg(string message)
    {
        return message?.Replace("<br>", "\n");
    }
    #endregion

    #region 輸入控制
    public override void OnKeyDown(InputEventArgs e)
    {
        if (canClose)
        {
            if (e.Key == Key.Cancel || e.Key == Key.Confrim || e.Key == Key.MouseLeft)
            {
                Close();
            }
        }
    }

    public override void OnKeyHeld(InputEventArgs e)
    {
    }

    public override void OnKeyUp(InputEventArgs e)
    {
    }

    public override void OnMouseControl(bool isControl)
    {
    }

    public override void OnMove(Vector2 diretion)
    {
    }

    public override void OnRightStickMove(Vector2 direction)
    {
    }
    #endregion
}
