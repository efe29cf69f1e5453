/*
 * Persists game state in PlayerPrefs: the mode, the saved-game flag, the first-entry flag,
 * per-mode high scores and a snapshot of score, tap count and every cell's level. Init caches the
 * three flags, and each setter writes PlayerPrefs and the cache together. The getters read the
 * cache, so Init must run before them.
 */
using System.Text;
using UnityEngine;

public class ResumeData
{
    public int Score;
    public int TouchCount;
    /// <summary>
    /// One level per cell, indexed by cell id; -1 is empty.
    /// </summary>
    public int[] gridObjsData;

}

public static class LocalSaveUtil
{
    public static readonly string EasyHighScoreData = "HighScore";
    public static readonly string HardHighScoreData = "HardHighScore";
    public static readonly string GameModel = "GameModel";
    public static readonly string HasSaveData = "IsPause";
    public static readonly string IsFirstEnterGame = "IsFirstEnterGame";
    public static readonly string ScoreRecord = "PauseScoreRecord";
    public static readonly string TouchCountRecord = "PauseTouchCountRecord";
    public static readonly string GridObjsScoreRecord = "GridObjsScoreRecoed";
    /// <summary>
    /// 1 means a saved board exists to resume.
    /// </summary>
    private static int isPause = 0;
    private static int isHard = 0;
    /// <summary>
    /// Stays 0 until a tap first finds two filled neighbours, so IsFirstTimeEnterGame tests for 0.
    /// </summary>
    private static int notFirstEnterGame = 0;
    public static void Init()
    {
        isHard = PlayerPrefs.GetInt(GameModel);
        isPause = PlayerPrefs.GetInt(HasSaveData);
        notFirstEnterGame = PlayerPrefs.GetInt(IsFirstEnterGame);
    }
    public static void SetPauseState(int value)
    {
        PlayerPrefs.SetInt(HasSaveData, value);
        isPause = value;
    }
    public static void SetFirstEnterState(int value)
    {
        PlayerPrefs.SetInt(IsFirstEnterGame, value);
        notFirstEnterGame = value;
    }
    public static bool HasPause()
    {
        return isPause == 1;
    }

    public static bool IsHard()
    {
        return isHard == 1;
    }
    public static void SetGameModel(int value)
    {
        isHard = value;
        PlayerPrefs.SetInt(GameModel, isHard);
    }

    public static bool IsFirstTimeEnterGame()
    {
        return notFirstEnterGame == 0;
    }

    public static void SaveData()
    {
        UISystem ui = GameManager.instance.UI;
        GameCtrl gameCtrl = GameManager.instance.GetGameCtrl();
        PlayerPrefs.SetInt(ScoreRecord, (int)ui.HGamePanel.Score);
        PlayerPrefs.SetInt(TouchCountRecord, ui.HGamePanel.TouchCount);
        GridObj[] gridObjs = gameCtrl.GetGridObjs();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < gridObjs.Length; i++)
        {
            // Writes levels with a trailing comma, e.g. "0,-1,2,...,"; on load the empty piece
            // after the last comma is never read.
            sb.Append(gridObjs[i].GetPowOffsetCount().ToString());
            sb.Append(",");
        }

        PlayerPrefs.SetString(GridObjsScoreRecord, sb.ToString());
    }

    public static void SaveHighScore(int Score)
    {
        // High scores are kept per mode, chosen by the cached mode flag.
        PlayerPrefs.SetInt(isHard == 1 ? HardHighScoreData : EasyHighScoreData, Score);
    }

    public static int GetHighScore()
    {
        return PlayerPrefs.GetInt(isHard == 1 ? HardHighScoreData : EasyHighScoreData);
    }



    public static ResumeData LoadData()
    {
        GameCtrl gameCtrl = GameManager.instance.GetGameCtrl();
        ResumeData resumeData = new ResumeData();
        resumeData.Score = PlayerPrefs.GetInt(ScoreRecord);
        resumeData.TouchCount = PlayerPrefs.GetInt(TouchCountRecord);
        // An empty record splits into one empty string, which Convert.ToInt32 rejects. Reading
        // therefore relies on HasPause being 1 only after SaveData has written all 49 levels.
        string[] values = PlayerPrefs.GetString(GridObjsScoreRecord).Split(',');
        resumeData.gridObjsData = new int[GameCtrl.MaxCount];
        for (int i = 0; i < GameCtrl.MaxCount; i++)
        {
            resumeData.gridObjsData[i] = System.Convert.ToInt32(values[i]);
        }
        return resumeData;
    }

    public static void ClearForTest()
    {
        // Clearing the saved flag makes the next start seed a new board.
        SetPauseState(0);
        PlayerPrefs.SetInt(ScoreRecord, 0);
        PlayerPrefs.SetInt(TouchCountRecord, 0);
        PlayerPrefs.SetInt(IsFirstEnterGame,0);
        PlayerPrefs.SetString(GridObjsScoreRecord, "");
    }
}
