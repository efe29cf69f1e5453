/*
 * Runs one game on a 7×7 board of cells that each hold a power-of-two level, with -1 meaning
 * empty. Init builds the cells once. StartGame then either restores a saved board or seeds nine
 * random cells. Each accepted tap on an empty cell ends in GenerateRandomScore, which spawns
 * numbers, bumps the tap count, saves and checks for game over. The cells keep CurAvailableGridObj
 * in step with their levels, and spawning reads only that list.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class GameCtrl : MonoBehaviour
{
    /**
     * 模式： True 困难模式 False 简单模式
     */
    public bool isHard = false;
    //格子总数
    public static readonly int MaxCount = 49;
    //行数和列数
    [HideInInspector] public int rowCount = 7;
    [HideInInspector] public int colCount = 7;
    public bool isGameOver = false;
    public bool isGenerateRandom = false;
    public GameObject GridObj;
    public GameObject GridContentBg;
    public Transform GridGroup;
    public Transform FrontLayer;
    GridObj[] gridObjs;
    //当前可用的格子
    public List<int> CurAvailableGridObj;
    GamePanel gamePanel;
    public void Init()
    {
        gridObjs = new GridObj[MaxCount];
        for (int i = 0; i < MaxCount; i++)
        {
            GridObj p = GenerateNewGridObj();
            p.Init(this, i);
            gridObjs[i] = p;
        }

        CurAvailableGridObj = new List<int>();
        gamePanel = GameManager.instance.UI.HGamePanel;
    }
    public void StartGame()
    {
        CurAvailableGridObj.Clear();
        isGameOver = false;
        // Emptying all 49 cells through SetScore(0) re-adds every id to the cleared list, so the
        // seeding below can use any cell.
        for (int i = 0; i < gridObjs.Length; i++)
        {
            gridObjs[i].SetScore(0);
        }
        if (LocalSaveUtil.HasPause())
        {
            ResumeGame();
        }
        else
        {
            gamePanel.Score = 0;
            gamePanel.TouchCount = 0;
            for (int i = 0; i < 9; i++)
            {
                // A roll above 0.2 gives 1 and anything else gives 2, so about four in five seeds
                // are 1 (level 0) and the rest 2 (level 1).
                int value = UnityEngine.Random.Range(0, 1f) > 0.2f ? 1 : 2;
                Vector2 pos = getRandomPos();

                setScoreByPos((int)pos.x, (int)pos.y, value);
            }

            // The board is written before the pause flag becomes 1, so a resume never finds the
            // flag without grid data behind it.
            LocalSaveUtil.SaveData();
            LocalSaveUtil.SetPauseState(1);
        }

    }

    public void ResumeGame()
    {
        ResumeData data = LocalSaveUtil.LoadData();
        gamePanel.Score = data.Score;
        gamePanel.TouchCount = data.TouchCount;

        for (int i = 0; i < gridObjs.Length; i++)
        {
            // Saved values are levels, not plain values, so they go straight to SetPowOffsetCount;
            // -1 restores an empty cell.
            gridObjs[i].SetPowOffsetCount(data.gridObjsData[i]);
        }
    }

    public void GenerateRandomScore()
    {
        if (isGenerateRandom) return;
        isGenerateRandom = true;
        WeightObj weightObj = GetWeightObj(LocalSaveUtil.IsHard());
        int genCount = GenNewNumCount(weightObj);
        // The spawn count is capped by free cells: with 3 free and a profile asking for 4, only 3
        // spawn. Each placement fills one cell, so the list is never empty when getRandomPos runs.
        int tempLength = CurAvailableGridObj.Count > weightObj.GenNums[genCount] ? weightObj.GenNums[genCount] : CurAvailableGridObj.Count;
        for (int i = 0; i < tempLength; i++)
        {
            int scoreIndex = GetIndexByWeight(weightObj.ScoreWeights);
            Vector2 randomPos = getRandomPos();

            // Scores holds plain values, which SetScore stores as levels; a value of 1 is level 0.
            setScoreByPos((int)randomPos.x, (int)randomPos.y, weightObj.Scores[scoreIndex]);
        }

        // The count rises after the profile was chosen, so this tap's spawn used the pre-tap
        // count.
        gamePanel.TouchCount++;

        isGenerateRandom = false;


        LocalSaveUtil.SaveData();

        if (CurAvailableGridObj.Count <= 0)
        {
            gameOver();
        }
    }

    /// <summary>
    /// Tap-count bands pick the profile. Hard uses up to 100, up to 300, up to 500 and above for
    /// indexes 0 to 3. Easy adds a band up to 30, so easy at 150 taps takes EasyModel[2].
    /// </summary>
    public WeightObj GetWeightObj(bool isHard)
    {
        WeightObj weightObj = null;
        WeightObj[] Models = isHard ? WeightObj.HardModel : WeightObj.EasyModel;
        if (isHard)
        {
            if (gamePanel.TouchCount <= 100)
            {
                weightObj = Models[0];
            }
            else if (gamePanel.TouchCount > 100 && gamePanel.TouchCount <= 300)
            {
                weightObj = Models[1];
            }
            else if (gamePanel.TouchCount > 300 && gamePanel.TouchCount <= 500)
            {
                weightObj = Models[2];
            }
            else
            {
                weightObj = Models[3];
            }
        }
        else
        {
            if (gamePanel.TouchCount <= 30)
            {
                weightObj = Models[0];
            }
            else if (gamePanel.TouchCount > 30 && gamePanel.TouchCount <= 100)
            {
                weightObj = Models[1];
            }
            else if (gamePanel.TouchCount > 100 && gamePanel.TouchCount <= 300)
            {
                weightObj = Models[2];
            }
            else if (gamePanel.TouchCount > 300 && gamePanel.TouchCount <= 500)
            {
                weightObj = Models[3];
            }
            else
            {
                weightObj = Models[4];
            }
        }
        return weightObj;
    }

    public void AddScore(int value)
    {
        gamePanel.Score += value;
    }

    int GenNewNumCount(WeightObj weightObj)
    {
        if (weightObj.NumWeights.Length == 1)
        {
            return 0;
        }
        else
        {
            return GetIndexByWeight(weightObj.NumWeights);
        }
    }

    /// <summary>
    /// Rolls once in [0,1] and walks the cumulative bands. With weights {0.8, 0.2} and a roll of
    /// 0.9, band 0 (0 to 0.8) is skipped and band 1 (0.8 to 1.0) matches. A roll exactly on a
    /// boundary, or past the summed weights, matches no band and returns 0.
    /// </summary>
    int GetIndexByWeight(float[] weights)
    {
        int tempIndex = 0;
        float random = Random.Range(0, 1f);
        float tempTarget = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            if (random > tempTarget && random < tempTarget + weights[i])
            {
                tempIndex = i;
                break;
            }
            else
            {
                tempTarget = tempTarget + weights[i];
            }
        }

        return tempIndex;
    }

    Vector2 getRandomPos()
    {
        int index = UnityEngine.Random.Range(0, CurAvailableGridObj.Count);
        GridObj temp = gridObjs[CurAvailableGridObj[index]];
        // Retries until it hits an empty cell; since the list holds only empty ids the first pick
        // normally passes. Callers must ensure the list is not empty.
        while (temp.GetPowOffsetCount() != -1)
        {
            index = UnityEngine.Random.Range(0, CurAvailableGridObj.Count);
            temp = gridObjs[CurAvailableGridObj[index]];
        }
        return new Vector2(temp.X, temp.Y);
    }

    void setScoreByPos(int x, int y, int value)
    {
        // Row-major index: x 2, y 3 gives 23, the same id GridObj.Init gave that cell, because
        // rows and columns are both 7.
        int index = x + y * rowCount;
        gridObjs[index].SetScore(value);
    }
    public GridObj[] GetGridObjs()
    {
        return gridObjs;
    }

    GridObj GenerateNewGridObj()
    {
        GameObject temp = Instantiate(GridObj);
        temp.transform.SetParent(GridGroup);
        Vector3 local = temp.transform.localPosition;
        local.z = 0;
        temp.transform.localPosition = local;
        return temp.GetComponent<GridObj>();
    }

    void gameOver()
    {
        isGameOver = true;
        gamePanel.GameOver();
        ClearGridsGroup();
        // Clearing the pause state makes the next StartGame seed a new board instead of resuming
        // this finished one.
        LocalSaveUtil.SetPauseState(0);
        Debug.Log("Game Over");
    }

    public void ClearGridsGroup()
    {
        // Empties every cell without saving, so any saved board and pause state stay as they were.
        for (int i = 0; i < gridObjs.Length; i++)
        {
            gridObjs[i].SetScore(0);
        }
    }
}
