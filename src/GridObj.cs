/*
 * Each board cell stores a level, where -1 is empty and level n shows 2^n, and reacts to taps on
 * empty cells. A tap finds the nearest filled cell in each of the four directions and groups them
 * by level. It merges the largest group into the tapped cell, scoring it and flying the absorbed
 * cells in as ghost tiles. Every level change goes through SetPowOffsetCount, which also keeps
 * GameCtrl's free-cell list and the label in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;

public class GridObj : MonoBehaviour
{
    int id = -1;
    int x;
    int y;
    /// <summary>
    /// Level of the cell; -1 means empty.
    /// </summary>
    int powCount = -1;
    public static readonly float GridSize = 92;
    public static readonly Vector2 GridObjOffset = new Vector2(7, 7);
    public int _ID { get { return id; } }
    public int X { get { return x; } }
    public int Y { get { return y; } }

    bool isShaking = false;

    public ParticleSystem explosion1;

    [HideInInspector] public RectTransform rectTransform;
    public UnityEngine.UI.Image ContentBg;
    public UnityEngine.UI.Text ScoreTxt;
    [HideInInspector] public Button Btn;
    AudioSource player;
    GameCtrl manager;


    ActionCallback handle;
    public void Init(GameCtrl gameCtrl, int ID)
    {
        manager = gameCtrl;
        this.id = ID;

        // Id 23 gives x 2 and y 3 on the 7-wide board.
        x = ID % manager.colCount;
        y = ID / manager.rowCount;

        rectTransform = GetComponent<RectTransform>();
        rectTransform.sizeDelta = Vector2.one * GridObj.GridSize;
        rectTransform.localScale = Vector3.one;

        player = GetComponent<AudioSource>();

        Btn = GetComponentInChildren<Button>();
        Btn.onClick.AddListener(() =>
        {
            // The sound plays on every tap, including taps the checks below reject.
            if (GameManager.instance.UI.isPlayAudio)
            {
                player.Play();
            }

            //限制同时点击2指timeline抖动
            if (Input.touchCount > 1)
                return;

            if (manager.isGameOver) return;

            // Only empty cells accept a tap.
            if (powCount != -1) return;

            // Merging runs first, and absorbed cells are emptied at once, so they are already free
            // when this tap spawns. An unmerged tapped cell may receive a spawn itself.
            CheckForCalculate();
            manager.GenerateRandomScore();
        });

        SetScore(0);
    }
    //计算临近格子中等级相同进行合并
    public void CheckForCalculate()
    {
        GridObj[] objs = manager.GetGridObjs();
        Dictionary<string, GridObj> dirObjs = new Dictionary<string, GridObj>();
        Dictionary<int, List<GridObj>> sameDic = new Dictionary<int, List<GridObj>>();

        int index = x + y * manager.colCount;
        // The search can reach the far edge: at x 2, maxSideC is 5, right stays valid up to i 4
        // and left up to i 2. Each side keeps the first filled cell found, which need not be
        // adjacent, and the loop stops once both sides have one.
        int maxSideC = manager.colCount - x > x ? manager.colCount - x : x;
        for (int i = 1; i <= maxSideC; i++)
        {
            int right = index + i;
            if (x + i < manager.colCount && !dirObjs.ContainsKey("right"))
            {
                if (objs[right].GetPowOffsetCount() > -1)
                {
                    dirObjs.Add("right", objs[right]);
                }
            }

            int left = index - i;
            if (x - i >= 0 && !dirObjs.ContainsKey("left"))
            {
                if (objs[left].GetPowOffsetCount() > -1)
                {
                    dirObjs.Add("left", objs[left]);
                }
            }

            if (dirObjs.ContainsKey("right") && dirObjs.ContainsKey("left"))
            {
                break;
            }
        }

        // The same nearest-filled search runs along the column, stepping by a whole row each time.
        int maxSideR = manager.rowCount - y > y ? manager.colCount - y : y;
        for (int i = 1; i <= maxSideR; i++)
        {
            int down = index + i * manager.rowCount;
            if (y + i < manager.rowCount && !dirObjs.ContainsKey("down"))
            {
                if (objs[down].GetPowOffsetCount() > -1)
                {
                    dirObjs.Add("down", objs[down]);
                }
            }

            int up = index - i * manager.rowCount;
            if (y - i >= 0 && !dirObjs.ContainsKey("up"))
            {
                if (objs[up].GetPowOffsetCount() > -1)
                {
                    dirObjs.Add("up", objs[up]);
                }
            }


            if (dirObjs.ContainsKey("down") && dirObjs.ContainsKey("up"))
            {
                break;
            }
        }


        // With fewer than two filled neighbours no merge is possible, so the cell only shakes.
        if (dirObjs.Count < 2)
        {
            ShakeAction();
        }
        else
        {
            CalculateNewNumber(dirObjs, sameDic);
        }
    }

    /// <summary>
    /// Only the first two groups in the chosen order matter: the first lifts this cell's level and
    /// scores, the second can only score and be cleared.
    /// </summary>
    private void CalculateNewNumber(Dictionary<string, GridObj> dirObjs, Dictionary<int, List<GridObj>> sameDic)
    {
        //取出相同分数
        foreach (var item in dirObjs)
        {
            if (!sameDic.ContainsKey(item.Value.GetPowOffsetCount()))
            {
                sameDic.Add(item.Value.GetPowOffsetCount(), new List<GridObj>());
                sameDic[item.Value.GetPowOffsetCount()].Add(item.Value);
            }
            else
            {
                sameDic[item.Value.GetPowOffsetCount()].Add(item.Value);
            }
        }

        //四个方向的格子数值各不相同
        if (sameDic.Count == 4)
        {
            ShakeAction();
            return;
        }

        //按照多少相同来排序
        IEnumerable<KeyValuePair<int, List<GridObj>>> q = from kvp in sameDic orderby kvp.Value.Count descending select kvp;
        //当上下左右无4个相同的情况下      和    上下左右组成的相同的组数只有2组
        if (sameDic.Count == 2)
        {
            //且2组的相同格子数量相等
            if (sameDic.First().Value.Count == sameDic.Last().Value.Count)
            {
                //按照数值重新排序
                q = from kvp in sameDic orderby kvp.Key descending select kvp;
            }
        }

        // For two equal-sized groups, say a level-1 pair and a level-3 pair, the level-3 pair
        // comes first. It sets this cell's level and the level-1 pair only scores.
        var enumerator = q.GetEnumerator();

        //最多相同数量的组
        enumerator.MoveNext();
        KeyValuePair<int, List<GridObj>> kvp1 = enumerator.Current;
        List<GridObj> gridobjs = kvp1.Value;
        // A first group of one means every group has one cell, so nothing merges and, unlike the
        // four-level case, no shake plays.
        if (gridobjs.Count >= 2)
        {
            // Four matches add two levels, two or three add one. The score is 2^level for two or
            // four cells and 2^(level+1) for three. Three level-1 neighbours give level 2 and 4
            // points; four level-0 neighbours give level 2 and 1 point.
            int extraLevel = gridobjs.Count == 4 ? 2 : 1;
            this.SetPowOffsetCount(extraLevel + kvp1.Key);
            int score = gridobjs.Count == 3 ? 1 << (kvp1.Key + 1) : 1 << kvp1.Key;
            manager.AddScore(score);
            // The explosion and flip run once, after the last ghost lands.
            MoveActions(gridobjs, () =>
            {
                GenerateExplosion();
                FlipYAction();
            });
        }
        // The tutorial ends on the first tap that gets here, whether or not it merged.
        if (LocalSaveUtil.IsFirstTimeEnterGame())
        {
            LocalSaveUtil.SetFirstEnterState(1);
            var tempObj = manager.GetGridObjs()[16];
            tempObj.transform.DOKill();
            GameManager.instance.UI.HGamePanel.StopTipsAnimation();
            tempObj.transform.localScale = Vector3.one;
        }
        // A single group means all found neighbours share a level and were already handled.
        if (sameDic.Count < 2)
        {
            return;
        }
        enumerator.MoveNext();
        KeyValuePair<int, List<GridObj>> kvp2 = enumerator.Current;
        gridobjs = kvp2.Value;
        // This is only reachable with two groups of two; these cells are cleared and scored but
        // add no level.
        if (gridobjs.Count >= 2)
        {
            manager.AddScore(1 << kvp2.Key);
            MoveActions(gridobjs, () => { });
        }
    }

    void ShakeAction()
    {
        // Ignores taps while a shake runs; the callback clears the flag.
        if (isShaking) return;
        isShaking = true;
        transform.localScale = Vector3.one;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(transform.DOShakeScale(0.5f, 1f, 10, 90, true));
        sequence.AppendCallback(() =>
         {
             isShaking = false;
         });
    }

    //选中后的翻转动画
    void FlipYAction()
    {
        Sequence sequence = DOTween.Sequence();
        // The content grows from zero while spinning a full turn round Y over one second.
        ContentBg.transform.localScale = Vector3.zero;
        sequence.Append(ContentBg.transform.DOScale(Vector3.one, 1));
        sequence.Join(ContentBg.transform.DOLocalRotate(new Vector3(0, 360, 0), 1, RotateMode.FastBeyond360)).SetEase(Ease.InOutBack);

    }


    void MoveActions(List<GridObj> gridObj, ActionCallback handle)
    {
        for (int i = 0; i < gridObj.Count; i++)
        {
            GridObj curObj = gridObj[i];
            // Hides the source's content so only the ghost is seen moving.
            curObj.ContentBg.gameObject.SetActive(false);
            ActionCallback temp = i == gridObj.Count - 1 ? handle : null;
            GameObject tempObj = GenerateFakeGridObj(curObj);
            // The source is emptied before the ghost arrives, so it rejoins the free list
            // immediately.
            curObj.SetScore(0);

            Sequence sequence = DOTween.Sequence();
            sequence.Append(tempObj.transform.DOLocalMove(transform.localPosition, 0.2f)).SetEase(Ease.InCubic);
            sequence.AppendCallback(() =>
            {
                temp?.Invoke();
                Destroy(tempObj);
                curObj.ContentBg.gameObject.SetActive(true);
            });
        }
    }
    GameObject GenerateFakeGridObj(GridObj curObj)
    {
        GameObject temp = Instantiate(manager.GridContentBg);
        temp.transform.SetParent(manager.FrontLayer);
        temp.transform.localScale = Vector3.one;
        temp.transform.localPosition = curObj.transform.localPosition;
        // The ghost copies the source's label so the moving tile shows the same number.
        temp.GetComponentInChildren<Text>().text = curObj.ScoreTxt.text;

        return temp;
    }

    void GenerateExplosion()
    {
        var explosion = Instantiate(explosion1);
        explosion.transform.SetParent(manager.FrontLayer);
        Vector3 expPos = transform.localPosition;
        expPos.z -= 10;
        explosion.transform.localPosition = expPos;
        explosion.transform.localScale = Vector3.one;
    }
    public void SetPowOffsetCount(int value)
    {
        powCount = value;

        ScoreTxt.enabled = powCount != -1;

        // Filled cells get an opaque white background, empty ones a fully transparent one.
        ContentBg.color = powCount != -1 ? GameManager.GetNewColor("#FFFFFFFF") : GameManager.GetNewColor("#FFFFFF00");

        if (powCount == -1)
        {
            // The Contains check keeps ids unique when an already empty cell is emptied again.
            if (!manager.CurAvailableGridObj.Contains(_ID))
            {
                manager.CurAvailableGridObj.Add(_ID);
            }
        }
        else
        {
            manager.CurAvailableGridObj.Remove(_ID);
        }


        if (ScoreTxt.enabled)
        {
            string scoreText = "";
            // Levels 10 to 27 use the fixed short labels below; any other level shows 2^level, so
            // level 5 reads "32".
            switch (powCount)
            {
                case 10:
                    scoreText = "1K";
                    break;
                case 11:
                    scoreText = "2K";
                    break;
                case 12:
                    scoreText = "4K";
                    break;
                case 13:
                    scoreText = "8K";
                    break;
                case 14:
                    scoreText = "16K";
                    break;
                case 15:
                    scoreText = "32K";
                    break;
                case 16:
                    scoreText = "64K";
                    break;
                case 17:
                    scoreText = "12W";
                    break;
                case 18:
                    scoreText = "24W";
                    break;
                case 19:
                    scoreText = "48W";
                    break;
                case 20:
                    scoreText = "96W";
                    break;
                case 21:
                    scoreText = "2M";
                    break;
                case 22:
                    scoreText = "4M";
                    break;
                case 23:
                    scoreText = "8M";
                    break;
                case 24:
                    scoreText = "16M";
                    break;
                case 25:
                    scoreText = "32M";
                    break;
                case 26:
                    scoreText = "64M";
                    break;
                case 27:
                    scoreText = "1E";
                    break;


                default:
                    int score = 1 << powCount;
                    scoreText = score.ToString();
                    break;
            }

            ScoreTxt.text = scoreText;
            // Every non-empty assignment plays the flip, including restores and spawns.
            FlipYAction();
        }

    }
    public void SetScore(int value)
    {
        int level = -1;
        // Counts halvings to get the level: 8 goes 4, 2, 1, 0 and ends at level 3. 1 gives 0, 0
        // gives -1 and 6 gives 2, the floor of log2.
        while (value != 0)
        {
            value = value / 2;
            level++;
        }
        SetPowOffsetCount(level);
    }

    public int GetPowOffsetCount()
    {
        return powCount;
    }
    public int GetScore()
    {
        if (powCount != -1)
        {
            return 1 << powCount;
        }
        return 0;
    }
}
