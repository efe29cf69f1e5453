/// <summary>
/// Four values, in order: StartPanel, GamePanel, SettlePanel and MakesurePopup.
/// </summary>
public enum PanelType
{
    StartPanel,
    GamePanel,
    SettlePanel,
    MakesurePopup
}
