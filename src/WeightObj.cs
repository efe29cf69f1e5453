/*
 * Pairs number and score tables with integer weights that the constructor turns into fractions of
 * their total; the static tables have 4 hard and 5 easy slots, null until assigned.
 */
using UnityEngine;

public class WeightObj
{
    public int[] GenNums;
    public float[] NumWeights;
    public int[] Scores;
    public float[] ScoreWeights;
    public static WeightObj[] HardModel = new WeightObj[4];
    public static WeightObj[] EasyModel = new WeightObj[5];

    public WeightObj(int[] nums, int[]  weights, int[] scores, int[] scoreWeights)
    {
        GenNums = nums;
        NumWeights = TransWeightToPercent(weights);
        Scores = scores;
        ScoreWeights = TransWeightToPercent(scoreWeights);
    }

    /// <summary>
    /// Divides each weight by the sum: for example, {1, 3} gives {0.25, 0.75}. An empty array gives
    /// an empty result, and all zeros give NaN from 0/0.
    /// </summary>
    private float[] TransWeightToPercent(int[] weights)
    {
        float total = 0;
        float[] percents = new float[weights.Length];

        for (int i = 0; i < percents.Length; i++)
        {
            total += weights[i];
        }

        for (int i = 0; i < percents.Length; i++)
        {
            percents[i] = weights[i] / total;
        }

        return percents;
    }

}
