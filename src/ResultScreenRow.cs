/*
 * Pairs a result category with its count and XP texts for ResultScreen to fill.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class ResultScreenRow : MonoBehaviour {
    [Header("ResultScreen - Row")]
    public ResultRowType type;

    public Text resultRaw;

    public Text resultXp;
}
