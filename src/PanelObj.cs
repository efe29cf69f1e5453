/*
 * Base for UI panels: Init stores the owning UISystem and hides the panel, and Show and Hiden
 * switch its GameObject on or off.
 */
using UnityEngine;

public class PanelObj : MonoBehaviour
{

    public PanelType Type;
    public bool isPopup;

    protected UISystem manager;

    public virtual void Init(UISystem manager)
    {
        this.manager = manager;
        Hiden();
    }

    public virtual void UpdateData() { }

    public virtual void Show()
    {
        this.gameObject.SetActive(true);
    }

    public virtual void Hiden()
    {
        this.gameObject.SetActive(false);
    }

}
