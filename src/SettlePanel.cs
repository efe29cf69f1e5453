/*
 * Results screen: the caller must set the run's score with SetCurScore before the panel is shown,
 * because showing it runs UpdateData. UpdateData then shows that score beside the stored best,
 * saves a new best and shows the current mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettlePanel : PanelObj
{

    public Text SCurScore;
    public Text SHistoryScore;
    public Text ModelTxt;
    public Button BackStartPanelBtn;

    private int historyScore;
    private int curScore;

    public override void Init(UISystem manager)
    {
        base.Init(manager);
        BackStartPanelBtn.onClick.AddListener(()=>{
            BackToStartPanel();
        });
    }

    public override void UpdateData()
    {
        base.UpdateData();
        // The best is read before any save, so on a new record the second line still shows the
        // previous best; for example, with a best of 80 and a score of 95, it shows 80.
        historyScore = LocalSaveUtil.GetHighScore();

        SCurScore.text = string.Format("您的得分: <color=\"#FF0000\"> {0} </color>", curScore);
        SHistoryScore.text = string.Format("最高分: <color=\"#FF0000\"> {0} </color>", historyScore);

        if (historyScore < curScore)
        {
            LocalSaveUtil.SaveHighScore(curScore);
        }

        // 显示游戏模式
        ModelTxt.text = string.Format("当前模式：<color=\"#FF0000\"> {0} </color>", LocalSaveUtil.IsHard() ? "疯狂":"困难");
        
    }

    public void SetCurScore(int value)
    {
        curScore = value;
    }

    public void BackToStartPanel()
    {
        manager.ShowSpecialPanel(PanelType.StartPanel);
    }
}
