// The host's part, which Unity plays in the game: builds in code the objects that the game's scene
// holds (the engine scene itself is not written; art is a blank placeholder), runs the frames of the
// stand-in in stubs/ and plays typed commands.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// Lays out the objects in the constructor; Run then plays one command and a second of frames, and
/// Screen prints what is visible under Canvas.
/// </summary>
public class Scene
{
    /// <summary>
    /// The only tree that Find searches and Screen prints, so objects outside it can be neither
    /// clicked nor seen.
    /// </summary>
    public readonly Transform Canvas;

    public Scene()
    {
        // Roots and tweens are static in the stub, so this clear keeps a second Scene from running
        // the first one's objects in its frames.
        Engine.Clear();
        GameObject managerObj = new GameObject("GameManager");
        // The three game scripts share one object, and the frame loop runs them in the order they
        // were added: GameManager, then GameCtrl, then UISystem.
        GameManager manager = managerObj.AddComponent<GameManager>();
        GameCtrl gameCtrl = managerObj.AddComponent<GameCtrl>();
        UISystem ui = managerObj.AddComponent<UISystem>();
        manager.atlas = new SpriteAtlas();
        ui.explosion = managerObj.AddComponent<AudioSource>();

        // Prefabs, outside the canvas.
        ParticleSystem explosion = new GameObject("Explosion").AddComponent<ParticleSystem>();
        // The cell and tile prefabs stay roots outside Canvas: they are never printed or found,
        // but their behaviours still get frames.
        GameObject cell = new GameObject("GridObj");
        cell.AddComponent<RectTransform>();
        cell.AddComponent<AudioSource>();
        cell.AddComponent<Button>();
        GridObj gridObj = cell.AddComponent<GridObj>();
        // ContentBg and ScoreTxt lie inside cell, so a copy made by Instantiate gets its own,
        // while explosion1 points outside and stays shared by every copy.
        gridObj.ContentBg = Add<Image>("ContentBg", cell.transform);
        gridObj.ScoreTxt = Add<Text>("ScoreTxt", gridObj.ContentBg.transform);
        gridObj.explosion1 = explosion;
        GameObject tile = new GameObject("GridContentBg");
        tile.AddComponent<Image>();
        Add<Text>("Text", tile.transform);
        gameCtrl.GridObj = cell;
        gameCtrl.GridContentBg = tile;

        Canvas = new GameObject("Canvas").transform;
        StartPanel start = ui.HStartPanel = Add<StartPanel>("StartPanel", Canvas);
        start.StartBtn = Add<Button>("StartBtn", start.transform);
        start.StartBtnText = Add<Text>("StartBtnText", start.StartBtn.transform);
        start.ResetBtn = Add<Button>("ResetBtn", start.transform);
        start.EasyHighScoreText = Add<Text>("EasyHighScoreText", start.transform);
        start.HardHighScoreText = Add<Text>("HardHighScoreText", start.transform);
        start.ModelBtns = Add<Transform>("ModelBtns", start.transform).gameObject;
        // A zero scale fails Shown, so EasyBtn and HardBtn are neither printed nor clickable until
        // something scales ModelBtns up.
        start.ModelBtns.transform.localScale = Vector3.zero;
        start.EasyBtn = Add<Button>("EasyBtn", start.ModelBtns.transform);
        start.HardBtn = Add<Button>("HardBtn", start.ModelBtns.transform);
        start.ScrollBarHandle = Add<Image>("ScrollBarHandle", start.transform);

        GamePanel game = ui.HGamePanel = Add<GamePanel>("GamePanel", Canvas);
        game.ScoreText = Add<Text>("ScoreText", game.transform);
        game.TouchCountText = Add<Text>("TouchCountText", game.transform);
        game.Tips = Add<Text>("Tips", game.transform);
        game.Tips.text = "点击空格，四周相同的数字会合并进来";
        // Half scale is still non-zero, so Tips stays on screen.
        game.Tips.transform.localScale = Vector3.one * 0.5f;
        game.BackToStartBtn = Add<Button>("BackToStartBtn", game.transform);
        gameCtrl.GridGroup = Add<Transform>("GridGroup", game.transform);
        gameCtrl.FrontLayer = Add<Transform>("FrontLayer", game.transform);

        SettlePanel settle = ui.HSettlePanel = Add<SettlePanel>("SettlePanel", Canvas);
        settle.SCurScore = Add<Text>("SCurScore", settle.transform);
        settle.SHistoryScore = Add<Text>("SHistoryScore", settle.transform);
        settle.ModelTxt = Add<Text>("ModelTxt", settle.transform);
        settle.BackStartPanelBtn = Add<Button>("BackStartPanelBtn", settle.transform);

        MakesurePanel makesure = ui.HMakesurePanel = Add<MakesurePanel>("MakesurePanel", Canvas);
        makesure.isPopup = true;
        makesure.Bg = Add<Transform>("Bg", makesure.transform);
        // As with ModelBtns, the popup's buttons stay hidden and unclickable while Bg is at zero
        // scale.
        makesure.Bg.localScale = Vector3.zero;
        makesure.CancelBtn = Add<Button>("CancelBtn", makesure.Bg);
        makesure.MakesureBtn = Add<Button>("MakesureBtn", makesure.Bg);

        ui.AudioSwitch = Add<Toggle>("AudioSwitch", Canvas);
        // The stub's Toggle starts off, so this set fires onValueChanged for listeners added so
        // far; any that are added in Start, on the first frame, miss it.
        ui.AudioSwitch.isOn = true;
    }

    /// <summary>
    /// Makes a named child of parent and gives back its T; GetComponent comes first because every
    /// GameObject already has a Transform, so Add&lt;Transform&gt; returns that one.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Runs one command (click NAME, tap X Y, toggle NAME; an empty one only lets time pass), then
    /// one second of frames, and returns what it says followed by the screen.
    /// </summary>
    public string Run(string command)
    {
        // An empty or blank command gives no words: nothing is said, and only the frames run.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Behaviour widget = null;
        // A name that is missing, or that has no Button or Toggle, leaves widget null and leads to
        // the help line.
        if (words.Length == 2 && words[0] == "click") widget = Find(Canvas, words[1])?.GetComponent<Button>();
        else if (words.Length == 2 && words[0] == "toggle") widget = Find(Canvas, words[1])?.GetComponent<Toggle>();
        else if (words.Length == 3 && words[0] == "tap" && int.TryParse(words[1], out int x) && int.TryParse(words[2], out int y) && x >= 0 && x < 7 && y >= 0 && y < 7)
            widget = GameManager.instance.GetGameCtrl().GetGridObjs()[x + y * 7].Btn;

        string said = "";
        // A failed command still falls through to the frames below, so time passes either way.
        if (words.Length > 0 && widget == null) said = "commands: click NAME, tap X Y (0 to 6), toggle NAME, quit\n";
        else if (widget != null && !OnScreen(widget.transform)) said = command.Trim() + ": not on screen\n";
        else if (widget is Toggle toggle) toggle.isOn = !toggle.isOn;
        else if (widget is Button button) button.onClick.Invoke();

        // One second of frames: 60 at the default rate of 1/60; the bound is computed on every
        // pass, so a change to targetFrameRate during these frames changes the count.
        for (int i = 0; i < Math.Round(1 / Time.deltaTime); i++) Engine.RunFrame();
        return said + Screen();
    }

    /// <summary>
    /// Depth-first, the node before its children, so the first match in child order wins; hidden
    /// objects are searched too, and OnScreen rules them out later.
    /// </summary>
    static GameObject Find(Transform t, string name)
    {
        GameObject found = t.gameObject.name == name ? t.gameObject : null;
        for (int i = 0; i < t.childCount && found == null; i++) found = Find(t.GetChild(i), name);
        return found;
    }

    static bool Shown(Transform t)
    {
        // z scale is ignored, so a flat object with zero z counts as shown.
        return t.gameObject.activeSelf && t.localScale.x != 0 && t.localScale.y != 0;
    }

    static bool OnScreen(Transform t)
    {
        // Climbs to the root, where a null parent ends the check as true.
        return t == null || (Shown(t) && OnScreen(t.parent));
    }

    /// <summary>The texts on screen in order, the buttons and toggles by name, and the board.</summary>
    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        Show(Canvas, screen);
        return screen.ToString();
    }

    void Show(Transform t, StringBuilder screen)
    {
        // A hidden node hides its whole subtree.
        if (!Shown(t)) return;
        GameCtrl gameCtrl = GameManager.instance.GetGameCtrl();
        // GridGroup is printed as the board instead of its children.
        if (t == gameCtrl.GridGroup)
        {
            // GroupBy keeps the order of first appearance, so rows and cells follow the list; each
            // cell fills five columns, and a count of -1 prints "." (a text of 16 prints as "
            // 16").
            foreach (var row in gameCtrl.GetGridObjs().GroupBy(cell => cell.Y))
                screen.AppendLine(string.Concat(row.Select(cell => (cell.GetPowOffsetCount() == -1 ? "." : cell.ScoreTxt.text).PadLeft(5))));
            return;
        }
        Text text = t.GetComponent<Text>();
        // Rich-text tags such as <color=...> are stripped; disabled or empty texts print nothing.
        if (text != null && text.enabled && text.text != "") screen.AppendLine(Regex.Replace(text.text, "<[^>]*>", "").Trim());
        // An object that is both a text and a button prints its text line first, then its name in
        // brackets.
        if (t.GetComponent<Button>() != null) screen.AppendLine("[" + t.gameObject.name + "]");
        Toggle toggle = t.GetComponent<Toggle>();
        if (toggle != null) screen.AppendLine("[" + t.gameObject.name + ": " + (toggle.isOn ? "on" : "off") + "]");
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), screen);
    }
}
