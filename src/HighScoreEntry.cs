/*
 * Holds the three text labels a single high-score row fills: rank, name, score.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HighScoreEntry : MonoBehaviour
{
    public TextMeshProUGUI highScorePosition;
    public TextMeshProUGUI highScoreName;
    public TextMeshProUGUI highScoreScore;
}
