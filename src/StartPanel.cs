/*
 * Start menu: Init wires the buttons, and UISystem calls UpdateData each time this panel becomes
 * current. If a paused game is saved, the start button resumes straight into the game panel.
 * Otherwise the start button shrinks to nothing and the two mode buttons pop up; clicking one
 * stores the mode and opens the game panel. The reset button, visible only when a paused game
 * exists, opens the confirmation popup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StartPanel : PanelObj
{

    public float ElapseSpeed = 1.5f;
    public Button ResetBtn;

    public bool IsWaitingForStart = true;
    public Button StartBtn;
    public Text EasyHighScoreText;
    public Text HardHighScoreText;
    public Text StartBtnText;

    public Image ScrollBarHandle;

    public GameObject ModelBtns;
    public Button EasyBtn;
    public Button HardBtn;

    public bool isPause;// 强制游戏仅开始一次

    public override void Init(UISystem manager)
    {
        base.Init(manager);

        StartBtn.onClick.AddListener(()=>{
            if (LocalSaveUtil.HasPause())
            {
                manager.ShowSpecialPanel(PanelType.GamePanel);
                return;
            }
            // The sequence plays its tweens one after another: the start button shrinks over 0.2
            // s, then the mode buttons grow to full size over 0.2 s.
            Sequence s = DOTween.Sequence();
            s.Append(StartBtn.transform.DOScale(Vector3.zero, 0.2f));
            s.Append(ModelBtns.transform.DOScale(Vector3.one, 0.2f));
        });

        EasyBtn.onClick.AddListener(()=>{
            StartGame(0);
        });

        HardBtn.onClick.AddListener(()=>{
            StartGame(1);
        });

        ResetBtn.onClick.AddListener(()=>{
            ShowMakesurePopup();
        });

    }

    public override void UpdateData()
    {
        // Snapping to zero before the tween makes the button grow in to 0.4 scale on every show,
        // not just the first.
        StartBtn.transform.localScale = Vector3.zero;
        StartBtn.transform.DOScale(Vector3.one * 0.4f, 0.2f);
        
        ResetBtn.gameObject.SetActive(LocalSaveUtil.HasPause());
        StartBtnText.text = LocalSaveUtil.HasPause() ? "继续" : "开始游戏";


        // GetInt returns 0 when no score is stored, so a fresh install shows 0 for both modes.
        int eh = PlayerPrefs.GetInt(LocalSaveUtil.EasyHighScoreData);
        EasyHighScoreText.text = string.Format("困难模式最高分：<color=\"#FF0000\"> {0} </color>", eh);

        int hh = PlayerPrefs.GetInt(LocalSaveUtil.HardHighScoreData);
        HardHighScoreText.text = string.Format("疯狂模式最高分：<color=\"#FF0000\"> {0} </color>", hh);
    }

    void Update()
    {
    }

    /// <summary>
    /// isHard is 0 from the easy button and 1 from the hard one. Resetting both scales restores the
    /// layout UpdateData expects on the next show: start button at 0.4, mode buttons hidden.
    /// </summary>
    public void StartGame(int isHard)
    {
        StartBtn.transform.localScale = Vector3.one * 0.4f;
        ModelBtns.transform.localScale = Vector3.zero;
        manager.ShowSpecialPanel(PanelType.GamePanel);
        LocalSaveUtil.SetGameModel(isHard);
    }

    private void starBarAnimation()
    {
        if (isPause)
        {
            return;
        }

        // 加载条逻数
        if (IsWaitingForStart)
        {
            if (Input.GetMouseButton(0))
            {
                ScrollBarHandle.fillAmount += Time.deltaTime * ElapseSpeed;
            }
            if (Input.GetMouseButtonUp(0))
            {
                ScrollBarHandle.fillAmount = 0;
            }

            if (ScrollBarHandle.fillAmount == 1)
            {
                ScrollBarHandle.color = GameManager.GetNewColor("#FFFFFF");
                IsWaitingForStart = false;
            }
        }
        if (!IsWaitingForStart)
        {
            isPause = true;
            manager.ShowSpecialPanel(PanelType.GamePanel);
        }
    }


    public void ShowMakesurePopup()
    {
        manager.ShowSpecialPanel(PanelType.MakesurePopup);
    }
}
