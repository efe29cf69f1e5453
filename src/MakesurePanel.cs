/*
 * Confirmation dialog for leaving a game: confirming drops the saved board and returns to the
 * start panel, and cancelling shrinks the dialog away. While it is shown, the start panel's
 * isPause is set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MakesurePanel : PanelObj
{
    public Transform Bg;
    public Button CancelBtn;
    public Button MakesureBtn;

    public override void Init(UISystem manager)
    {
        base.Init(manager);
        CancelBtn.onClick.AddListener(() =>
        {
            Cancel();
        });
        MakesureBtn.onClick.AddListener(() =>
        {
            Makesure();
        });
    }

    public override void UpdateData()
    {
        base.UpdateData();
        Bg.DOScale(Vector3.one,0.2f);
        manager.HStartPanel.isPause = true;
    }

    public void Cancel()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(Bg.DOScale(Vector3.zero, 0.2f));
        sequence.AppendCallback(() =>
        {
            // Hiden runs only after the 0.2 s shrink finishes; its override clears isPause.
            Hiden();
        });

    }

    public void Makesure()
    {
        Hiden();
        // With the flag at 0, the next StartGame seeds a new board instead of resuming.
        LocalSaveUtil.SetPauseState(0);
        manager.ShowSpecialPanel(PanelType.StartPanel);
    }

    public override void Hiden()
    {
        base.Hiden();
        manager.HStartPanel.isPause = false;
    }
}
