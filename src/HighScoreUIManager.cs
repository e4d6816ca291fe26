/*
 * Keeps a high-score table in PlayerPrefs under the key Score as one string of name:score; pairs
 * and shows it as instantiated rows. SaveHighScore takes the typed name and the score from
 * InGameUIManager.Instance, so that singleton must exist, then stores and redraws. AddNewScore
 * reads, parses, appends, sorts and writes back, and DisplayHighScoreUI rebuilds every row from
 * the stored string. The panel is shown only when UIManager reports the Highscore scene.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class HighScoreUIManager : MonoBehaviour
{
    /// <summary>
    /// Rows currently on screen, kept so the next redraw can destroy them.
    /// </summary>
    private List<GameObject> highScoreUIEntries = new List<GameObject>();
    public GameObject highScoreUIEntryPrefab;
    public Transform highScoreUIEntryParent;

    public TMP_InputField highScoreUIEntryText;

    public GameObject highScoreInput;

    public void SaveHighScore()
    {
        AddNewScore(highScoreUIEntryText.text, InGameUIManager.Instance.score);
        DisplayHighScoreUI();
    }

    public void DisableHighScoreInputUI()
    {
        highScoreInput.GetComponent<CanvasGroup>().alpha = 0;
        highScoreInput.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }
    public void DisplayHighScoreUI()
    {
        highScoreInput.GetComponent<CanvasGroup>().alpha = 0;
        highScoreInput.GetComponent<CanvasGroup>().blocksRaycasts = false;
        
        // Walking backward means RemoveAt never shifts an index that is still to be visited.
        for (int i = highScoreUIEntries.Count - 1; i >= 0; i--)
        {
            GameObject poolHighScoreUIEntry = highScoreUIEntries[i];
            highScoreUIEntries.RemoveAt(i);
            Destroy(poolHighScoreUIEntry);
        }

        var scoreString = PlayerPrefs.GetString("Score");
        
        // Rows appear in stored order, already sorted by AddNewScore, and are numbered from 1.
        foreach (var (playerName, score) in ParseScores(scoreString))
        {
            HighScoreEntry newHighScoreUIEntry = Instantiate(highScoreUIEntryPrefab, highScoreUIEntryParent).GetComponent<HighScoreEntry>();
            highScoreUIEntries.Add(newHighScoreUIEntry.gameObject);
            
            newHighScoreUIEntry.highScorePosition.text = highScoreUIEntries.Count.ToString();
            newHighScoreUIEntry.highScoreName.text = playerName;
            newHighScoreUIEntry.highScoreScore.text = score.ToString();
        }
    }

    private void Awake()
    {
        UIManager.newSceneLoaded += SceneLoadingBehaviour;
    }

    private void OnDestroy()
    {
        UIManager.newSceneLoaded -= SceneLoadingBehaviour;
    }
    private void SceneLoadingBehaviour(string sceneName)
    {
        if (sceneName == "Highscore")
        {
            GetComponent<CanvasGroup>().alpha = 1;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
            
            highScoreInput.GetComponent<CanvasGroup>().alpha = 1;
            highScoreInput.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        else
        {
            // Other scenes hide this panel but leave the input group's state as it was.
            GetComponent<CanvasGroup>().alpha = 0;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
    }

    public void ClearHigh()
    {
        // An empty string parses back to an empty table.
        PlayerPrefs.SetString("Score", "");
    }

    public void AddNewScore(string playerName, int newScore)
    {
        string existingScores = PlayerPrefs.GetString("Score", "");

        List<(string playerName, int score)> highScores = ParseScores(existingScores);
        
        // ':' and ';' separate the stored entries, so they are dropped from the name.
        highScores.Add((playerName.Replace(":", "").Replace(";", ""), newScore));
        
        // Sorts in descending score order. List.Sort is not stable, so equal scores may come back
        // in either order. For example, stored p:5; plus (q, 9) becomes q:9;p:5;.
        highScores.Sort((a, b) => b.score.CompareTo(a.score));

        string updatedScores = BuildScoreString(highScores);
        PlayerPrefs.SetString("Score", updatedScores);
        // Save writes the prefs to storage now rather than only when the application quits.
        PlayerPrefs.Save();
    }

    private List<(string playerName, int score)> ParseScores(string scoreString)
    {
        List<(string playerName, int score)> highScores = new List<(string playerName, int score)>();

        if (string.IsNullOrEmpty(scoreString))
        {
            return highScores;
        }

        // A trailing ';' leaves a blank last element, which is skipped below.
        string[] entries = scoreString.Split(';');

        foreach (string entry in entries)
        {
            if (!string.IsNullOrWhiteSpace(entry))
            {
                string[] nameScore = entry.Split(':');
                // Malformed entries, those without exactly one ':' or with a score that does not
                // parse as int, are skipped instead of failing the whole table.
                if (nameScore.Length == 2)
                {
                    string playerName = nameScore[0];
                    if (int.TryParse(nameScore[1], out int score))
                    {
                        highScores.Add((playerName, score));
                    }
                }
            }
        }

        return highScores;
    }

    private string BuildScoreString(List<(string playerName, int score)> highScores)
    {
        StringBuilder builder = new StringBuilder();
        
        foreach ((string playerName, int score) in highScores)
        {
            builder.Append(playerName).Append(':').Append(score).Append(';');
        }
        return builder.ToString();
    }
}
