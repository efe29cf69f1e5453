/*
 * Shows the running score and tap count, starts a game whenever the panel is refreshed and
 * forwards game over to the settle panel. On the first ever entry it pulses a tip and shakes cell
 * 16 until a tap first finds two filled neighbours.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GamePanel : PanelObj
{
    public Text TouchCountText;
    public Text Tips;
    int touchCount;

    public int TouchCount
    {
        get
        {
            return touchCount;
        }

        set
        {
            touchCount = value;
            TouchCountText.text = string.Format("点击次数: {0}", touchCount);
        }
    }

    public Text ScoreText;
    float score;

    public float Score
    {
        get
        {
            return score;
        }

        set
        {
            score = value;
            ScoreText.text = string.Format("当前分数: {0}", score);
        }
    }

    public Button BackToStartBtn;


    GameCtrl gameCtrl;
    Sequence tipsAction;

    public override void Init(UISystem manager)
    {
        base.Init(manager);
        gameCtrl = GameManager.instance.GetGameCtrl();
        // ClearGridsGroup neither saves nor resets the pause flag, so the last saved board is
        // still resumed next time.
        BackToStartBtn.onClick.AddListener(() =>
        {
            manager.ShowSpecialPanel(PanelType.StartPanel);
            gameCtrl.ClearGridsGroup();
        });

        if (LocalSaveUtil.IsFirstTimeEnterGame())
        {
            TipsAnimation();
        }
    }

    public void TipsAnimation()
    {
        tipsAction = DOTween.Sequence();
        tipsAction.Append(Tips.transform.DOScale(Vector3.one * 0.55f, 1f)).SetEase(Ease.InSine);
        tipsAction.Append(Tips.transform.DOScale(Vector3.one * 0.5f, 0.9f)).SetEase(Ease.OutSine);
        // -1 loops forever; only StopTipsAnimation ends it.
        tipsAction.SetLoops(-1);
    }

    public void StopTipsAnimation()
    {
        tipsAction.Kill();
        Tips.transform.localScale = Vector3.one * 0.5f;
    }


    public override void UpdateData()
    {
        base.UpdateData();
        gameCtrl.StartGame();
        if (LocalSaveUtil.IsFirstTimeEnterGame())
        {
            // Cell 16 is x 2, y 2; GridObj.CalculateNewNumber kills this looping shake.
            gameCtrl.GetGridObjs()[16].transform.DOShakeScale(0.4f, 0.1f, 10, 90, true).SetLoops(-1);
        }
    }

    public void GameOver()
    {
        // The float score is truncated to an int for the settle panel.
        manager.HSettlePanel.SetCurScore((int)Score);
        manager.ShowSpecialPanel(PanelType.SettlePanel);
    }
}
