/*
 * Drives the game through a text-scripted Scene: each test sends commands such as "click X", "tap
 * x y" or "toggle X", then checks the returned screen text, the 7x7 board's levels and
 * PlayerPrefs. Each test instance points PLAYERPREFS_FILE at its own temporary file and launches a
 * fresh scene. A test that needs stored data sets PlayerPrefs first and calls Launch again, which
 * also acts as a relaunch. Helpers reach the live controller and panel through
 * GameManager.instance, lay tiles directly, step frames to spot animation and capture console
 * output to observe sounds.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game keeps static state (GameManager.instance, LocalSaveUtil, WeightObj's tables).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of shared/JOBS.md, then the rules they rest on, played on the start's scene.</summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own prefs file, and
    /// Dispose deletes it.
    /// </summary>
    readonly string prefs = Path.GetTempFileName();
    Scene scene;
    string screen;

    public GameTests()
    {
        // Set before the first Launch so that the scene built there already sees this test's file.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        Launch();
    }

    public void Dispose()
    {
        File.Delete(prefs);
    }

    /// <summary>
    /// Builds a new Scene and runs an empty command to get the first screen; a later call starts
    /// over from whatever was stored.
    /// </summary>
    void Launch()
    {
        scene = new Scene();
        screen = scene.Run("");
    }

    void Run(params string[] commands)
    {
        // Only the last command's output is kept in screen.
        foreach (string command in commands) screen = scene.Run(command);
    }

    static GameCtrl Ctrl { get { return GameManager.instance.GetGameCtrl(); } }
    static GamePanel Panel { get { return GameManager.instance.UI.HGamePanel; } }

    static GridObj Cell(int x, int y)
    {
        // Cells are row-major, seven per row: (3,3) is index 24, the centre of the 49 cells.
        return Ctrl.GetGridObjs()[x + y * 7];
    }

    static int[] Board()
    {
        // Level of each cell in index order; the tests read -1 as an empty cell.
        return Ctrl.GetGridObjs().Select(cell => cell.GetPowOffsetCount()).ToArray();
    }

    /// <summary>Empties the board, then puts the values "x,y=value ..." on it.</summary>
    static (GridObj cell, int level)[] Lay(string layout)
    {
        // An empty layout leaves the board empty and returns an empty array.
        Ctrl.ClearGridsGroup();
        return layout.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(tile =>
        {
            // "2,3=2" splits on the comma and the equals sign into 2, 3 and 2, so cell (2,3) gets
            // value 2, which is level 1.
            int[] n = tile.Split(',', '=').Select(int.Parse).ToArray();
            Cell(n[0], n[1]).SetScore(n[2]);
            // The level is read back after SetScore so that tests can later prove that untouched
            // tiles kept it.
            return (Cell(n[0], n[1]), Cell(n[0], n[1]).GetPowOffsetCount());
        }).ToArray();
    }

    /// <summary>Whether the scale leaves its rest within ten frames.</summary>
    static bool Moves(Transform transform, float rest)
    {
        bool moved = false;
        for (int i = 0; i < 10; i++)
        {
            Engine.RunFrame();
            // Every frame is checked, so an animation that is back at rest by the tenth frame
            // still counts; the float comparison is exact.
            moved |= transform.localScale.x != rest;
        }
        return moved;
    }

    static string Captured(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void LaunchShowsTheStartPageWithEachModesBest()
    {
        PlayerPrefs.SetInt(LocalSaveUtil.EasyHighScoreData, 12);
        PlayerPrefs.SetInt(LocalSaveUtil.HardHighScoreData, 34);
        // Clearing the table lets the check below show that Launch fills it again.
        Array.Clear(WeightObj.EasyModel);
        Launch();
        // 49 children are the 7x7 cells.
        Assert.Equal(49, Ctrl.GridGroup.childCount);
        Assert.NotNull(WeightObj.EasyModel[4]);
        Assert.Contains("困难模式最高分： 12", screen);
        Assert.Contains("疯狂模式最高分： 34", screen);
        Assert.Contains("[StartBtn]\n开始游戏", screen);
        Assert.DoesNotContain("[ResetBtn]", screen);
    }

    [Fact]
    public void NewGameDealsNineTilesAndStoresIt()
    {
        Run("click StartBtn", "click HardBtn");
        // Nine dealt tiles plus 40 empty cells make up all 49 cells.
        Assert.Equal(9, Board().Count(level => level == 0 || level == 1));
        Assert.Equal(40, Board().Count(level => level == -1));
        Assert.Contains("当前分数: 0", screen);
        Assert.Contains("点击次数: 0", screen);
        // The stored record is each cell's level followed by a comma, in cell order, e.g.
        // "-1,0,-1,…,".
        Assert.Equal(string.Concat(Board().Select(level => level + ",")), PlayerPrefs.GetString(LocalSaveUtil.GridObjsScoreRecord));
        Assert.Equal(1, PlayerPrefs.GetInt(LocalSaveUtil.HasSaveData));
        // Choosing HardBtn stores mode 1.
        Assert.Equal(1, PlayerPrefs.GetInt(LocalSaveUtil.GameModel));
    }

    [Fact]
    public void TapShakesAloneAndMergesWithTilesAround()
    {
        Run("click StartBtn", "click EasyBtn");
        Lay("");
        // Invokes the button directly, so the screen text is not refreshed; only the board and the
        // panel's counters are checked.
        Cell(3, 3).Btn.onClick.Invoke();
        Assert.True(Moves(Cell(3, 3).transform, 1f));
        // A lone tap on an empty board adds one or two tiles from the table.
        Assert.InRange(Board().Count(level => level != -1), 1, 2);
        Assert.Equal(1, Panel.TouchCount);

        // Two level-1 tiles beside (3,3) merge into it as level 2, for a score of 2 on the second
        // touch, which is also stored.
        Lay("2,3=2 4,3=2");
        Run("tap 3 3");
        Assert.Equal(2, Cell(3, 3).GetPowOffsetCount());
        Assert.Contains("当前分数: 2", screen);
        Assert.Contains("点击次数: 2", screen);
        Assert.Equal(2, PlayerPrefs.GetInt(LocalSaveUtil.TouchCountRecord));
    }

    /// <summary>Hard's last table always brings two tiles, so the one free cell caps them.</summary>
    [Fact]
    public void FullBoardEndsTheGameAndStoresAHigherBest()
    {
        PlayerPrefs.SetInt(LocalSaveUtil.HardHighScoreData, 1);
        Launch();
        Run("click StartBtn", "click HardBtn");
        // i runs from 1 to 48, so (i % 7, i / 7) covers every cell but (0,0); for example, i = 7
        // is (0,1).
        Lay(string.Join(" ", Enumerable.Range(1, 48).Select(i => i % 7 + "," + i / 7 + "=2")));
        // (0,0) now has neighbours of level 1 at (1,0) and level 2 at (0,1), so the tap cannot
        // merge and only shakes.
        Cell(0, 1).SetScore(4);
        // A score of 5 beats the stored best of 1, and 501 touches selects Hard's last table.
        Panel.Score = 5;
        Panel.TouchCount = 501;
        Run("tap 0 0");
        Assert.Contains("您的得分:  5", screen);
        // The settle screen shows the best from before this game, while the stored best becomes 5.
        Assert.Contains("最高分:  1", screen);
        Assert.Contains("当前模式： 疯狂", screen);
        Assert.Equal(5, PlayerPrefs.GetInt(LocalSaveUtil.HardHighScoreData));
        Assert.Equal(0, PlayerPrefs.GetInt(LocalSaveUtil.EasyHighScoreData));
        Assert.DoesNotContain("-1", PlayerPrefs.GetString(LocalSaveUtil.GridObjsScoreRecord));
        Run("click BackStartPanelBtn");
        Assert.Contains("疯狂模式最高分： 5", screen);
        Assert.Contains("开始游戏", screen);
    }

    [Fact]
    public void LeftGameResumesAfterBackAndAfterRelaunch()
    {
        Run("click StartBtn", "click EasyBtn");
        Lay("2,3=2 4,3=2");
        Run("tap 3 3");
        int[] board = Board();
        // Leaving keeps the game in memory; the relaunch below must rebuild it from PlayerPrefs.
        Run("click BackToStartBtn");
        Assert.Contains("继续", screen);
        Assert.Contains("[ResetBtn]", screen);
        Run("click StartBtn");
        Assert.Equal(board, Board());
        Launch();
        Run("click StartBtn");
        Assert.Equal(board, Board());
        Assert.Contains("当前分数: 2", screen);
        // Lay places tiles without counting a touch, so the one tap gives 1.
        Assert.Contains("点击次数: 1", screen);
    }

    [Fact]
    public void ResetAsksThenDropsTheSavedGame()
    {
        // ResetBtn only shows once a game has been left.
        Run("click StartBtn", "click EasyBtn", "click BackToStartBtn", "click ResetBtn");
        Assert.Contains("[CancelBtn]\n[MakesureBtn]", screen);
        Run("click CancelBtn");
        Assert.DoesNotContain("[CancelBtn]", screen);
        Assert.Contains("继续", screen);
        Run("click ResetBtn", "click MakesureBtn");
        Assert.DoesNotContain("[MakesureBtn]", screen);
        Assert.DoesNotContain("[ResetBtn]", screen);
        Assert.Contains("开始游戏", screen);
    }

    [Fact]
    public void AudioSwitchSilencesTheTap()
    {
        Run("click StartBtn", "click EasyBtn");
        // The first toggle silences the tap's sound output and the second brings it back.
        Assert.DoesNotContain("sound", Captured(() => Run("toggle AudioSwitch", "tap 0 0")));
        Assert.Contains("sound", Captured(() => Run("toggle AudioSwitch", "tap 0 0")));
    }

    [Fact]
    public void FirstRunHintStopsAtTheFirstTapWithTilesAround()
    {
        Run("click StartBtn", "click EasyBtn");
        Lay("");
        Run("tap 3 3");
        // The hint rests at scale 0.5 and the cells at 1; on a first run a lone tap animates both.
        Assert.True(Moves(Panel.Tips.transform, 0.5f));
        Assert.True(Moves(Cell(2, 2).transform, 1f));

        // With tiles around (3,3), this tap ends the hint, and the relaunch shows that this is
        // stored.
        Lay("2,3=2 4,3=1");
        Run("tap 3 3");
        Assert.False(Moves(Panel.Tips.transform, 0.5f));
        Assert.False(Moves(Cell(2, 2).transform, 1f));
        Launch();
        Run("click StartBtn");
        Assert.False(Moves(Panel.Tips.transform, 0.5f));
        Assert.False(Moves(Cell(2, 2).transform, 1f));
    }

    [Fact]
    public void AtlasGivesTheSpriteAndACopyOfItsPixels()
    {
        Texture2D texture = new Texture2D(4, 2);
        // Pixel i of the 4x2 texture has red i/8, so every pixel differs and the copied region can
        // be told apart.
        texture.SetPixels(Enumerable.Range(0, 8).Select(i => new Color(i / 8f, 0, 0, 1)).ToArray());
        Sprite sprite = Sprite.Create(texture, new Rect(1, 0, 2, 2), Vector2.one * 0.5f);
        sprite.name = "tile";
        GameManager.instance.atlas.Add(sprite);
        Assert.Same(sprite, GameManager.instance.GetAtlasSprite("tile"));
        Texture2D copy = (Texture2D)GameManager.instance.getTextureByName("tile");
        // The copy holds just the sprite's 2x2 rectangle starting at x = 1, moved to its own
        // origin.
        Assert.Equal(texture.GetPixels(1, 0, 2, 2), copy.GetPixels(0, 0, 2, 2));
    }

    [Fact]
    public void TestHelpersClearTheSavedGameAndTheFirstRun()
    {
        Run("click StartBtn", "click EasyBtn");
        LocalSaveUtil.SetFirstEnterState(1);
        // After clearing, StartBtn leads to mode choice again and a relaunch shows the start page
        // with the first-run state reset.
        GameManager.instance.ClearLocalDataForTest();
        Assert.Contains("测试", Captured(GameManager.instance.Test));
        Run("click BackToStartBtn", "click StartBtn");
        Assert.Contains("[EasyBtn]", screen);
        Launch();
        Assert.Contains("开始游戏", screen);
        Assert.True(LocalSaveUtil.IsFirstTimeEnterGame());
    }

    [Theory]
    [InlineData("3,2=2 3,0=8 0,3=2 6,3=2 3,6=2", 3, 2, 1)] // the nearest in each direction, up to the edge; four of a level
    [InlineData("3,2=2", -1, 0, 1)] // fewer than two around: the cell shakes
    [InlineData("3,2=4 3,4=4 2,3=4", 3, 8, 1)] // three of a level
    [InlineData("3,2=2 3,4=2 2,3=8 4,3=8", 4, 10, 1)] // two pairs: the higher goes in, the other scores
    [InlineData("3,2=1 3,4=2 2,3=4 4,3=8", -1, 0, 1)] // four different levels
    [InlineData("3,3=2 3,2=2 3,4=2", 1, 0, 0)] // a filled cell
    public void TapMerges(string layout, int level, int score, int touches)
    {
        // A level of -1 in the data skips the level check; a score of 0 means every laid tile must
        // keep its level.
        Run("click StartBtn", "click EasyBtn");
        var tiles = Lay(layout);
        Run("tap 3 3");
        Assert.Equal(score, Panel.Score);
        Assert.Equal(touches, Panel.TouchCount);
        if (level != -1) Assert.Equal(level, Cell(3, 3).GetPowOffsetCount());
        if (score == 0) Assert.All(tiles, tile => Assert.Equal(tile.level, tile.cell.GetPowOffsetCount()));
    }

    [Fact]
    public void NewTilesComeFromTheTable()
    {
        Run("click StartBtn", "click HardBtn");
        Lay("");
        // With 501 touches in Hard, an empty board gains exactly two tiles, leaving 47 empty.
        Panel.TouchCount = 501;
        Run("tap 3 3");
        Assert.Equal(2, Board().Count(level => level == 0 || level == 1));
        Assert.Equal(47, Board().Count(level => level == -1));
    }

    [Theory]
    [InlineData(true, 100, 0)]
    [InlineData(true, 101, 1)]
    [InlineData(true, 300, 1)]
    [InlineData(true, 301, 2)]
    [InlineData(true, 500, 2)]
    [InlineData(true, 501, 3)]
    [InlineData(false, 30, 0)]
    [InlineData(false, 31, 1)]
    [InlineData(false, 100, 1)]
    [InlineData(false, 101, 2)]
    [InlineData(false, 300, 2)]
    [InlineData(false, 301, 3)]
    [InlineData(false, 500, 3)]
    [InlineData(false, 501, 4)]
    public void TableForTheTouchCount(bool isHard, int touches, int table)
    {
        // The rows pin each boundary: Hard moves to the next table after 100, 300 and 500 touches,
        // and Easy after 30, 100, 300 and 500; for example, Easy at 31 gives table 1. Assert.Same
        // checks that the same table object is returned.
        Panel.TouchCount = touches;
        Assert.Same((isHard ? WeightObj.HardModel : WeightObj.EasyModel)[table], Ctrl.GetWeightObj(isHard));
    }

    [Fact]
    public void CellLabelsAndLevels()
    {
        GridObj cell = Cell(0, 0);
        foreach (var (level, label) in new[] { (5, "32"), (10, "1K"), (17, "12W"), (27, "1E") })
        {
            // Labels shorten large values: level 5 shows "32", and level 10 (1024) shows "1K".
            cell.SetPowOffsetCount(level);
            Assert.Equal(label, cell.ScoreTxt.text);
        }
        foreach (var (value, level) in new[] { (0, -1), (1, 0), (5, 2), (8, 3) })
        {
            // Value 0 empties the cell, and 5 lands on level 2 like 4 does.
            cell.SetScore(value);
            Assert.Equal(level, cell.GetPowOffsetCount());
        }
    }

    [Fact]
    public void LowerScoreKeepsTheBest()
    {
        PlayerPrefs.SetInt(LocalSaveUtil.EasyHighScoreData, 5);
        // A score of 3, below the stored 5, leaves the best unchanged when the settle panel shows.
        GameManager.instance.UI.HSettlePanel.SetCurScore(3);
        GameManager.instance.UI.ShowSpecialPanel(PanelType.SettlePanel);
        Assert.Equal(5, PlayerPrefs.GetInt(LocalSaveUtil.EasyHighScoreData));
    }
}
