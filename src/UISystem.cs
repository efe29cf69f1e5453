/*
 * Owns the panels and switches between them: Init hands this manager to each panel, which hides
 * it, then opens the start panel. ShowSpecialPanel treats full panels as exclusive, hiding the
 * current one before showing the next. Popups are shown on top and leave the current panel
 * untouched.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISystem : MonoBehaviour
{

    public bool isPlayAudio = true;

    public GamePanel HGamePanel;
    public StartPanel HStartPanel;
    public SettlePanel HSettlePanel;
    public MakesurePanel HMakesurePanel;

    private PanelObj curPanel;

    private Queue<PanelObj> popups;
    public AudioSource explosion;
    public Toggle AudioSwitch;

    public void Init()
    {
        popups = new Queue<PanelObj>();
        HStartPanel.Init(this);
        HGamePanel.Init(this);
        HSettlePanel.Init(this);
        HMakesurePanel.Init(this);

        // The toggle's value sets both the public isPlayAudio flag and whether the explosion
        // source plays on awake.
        AudioSwitch.onValueChanged.AddListener((value) =>
        {
            isPlayAudio = value;
            explosion.GetComponent<AudioSource>().playOnAwake = value;
        });

        ShowSpecialPanel(PanelType.StartPanel);
    }

    public void ShowSpecialPanel(PanelType type)
    {
        PanelObj p = null;
        switch (type)
        {
            case PanelType.StartPanel:
                p = HStartPanel;
                break;
            case PanelType.GamePanel:
                p = HGamePanel;
                break;
            case PanelType.SettlePanel:
                p = HSettlePanel;
                break;
            case PanelType.MakesurePopup:
                p = HMakesurePanel;
                break;
            default:
                break;
        }

        // A popup is queued and shown without changing curPanel, so the panel beneath stays
        // active.
        if (p.isPopup)
        {
            popups.Enqueue(p);
            p.Show();
            p.UpdateData();
        }
        else
        {
            // curPanel is null until the first non-popup panel is shown, so there is nothing to
            // hide then.
            if (curPanel != null)
            {
                curPanel.Hiden();
            }

            curPanel = p;

            curPanel.Show();
            curPanel.UpdateData();
        }
    }
}
