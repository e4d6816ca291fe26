/*
 * Runs the in-game HUD: a countdown shown as mm:ss and a score that rises by one on each
 * bubbleDropped event. The first instance becomes the static Instance that other scripts read the
 * score from; later ones remove their own component. When time runs out, GameOver asks
 * UIManager.Instance to unload the City scene. The HUD is visible only for openSceneName or
 * SampleScene.
 */
using UnityEngine;
using TMPro;

public class InGameUIManager : MonoBehaviour
{
    [SerializeField]private string openSceneName = "City";
    
    [SerializeField] TextMeshProUGUI scoreText;
    
    [Header("Timer Settings")]
    [Tooltip("Time (in seconds) to start counting down from.")]
    public float startTime = 60f;
    
    public int score;
    public static InGameUIManager Instance;

    [Header("UI Reference")]
    [Tooltip("Text component where the remaining time is displayed.")]
    public TextMeshProUGUI timerText;
    

    private float _timeRemaining;
    private bool  _timerRunning;

    private void Awake()
    {
        BubbleBehaviour.bubbleDropped += IncreaseScore;
        
        UIManager.newSceneLoaded += SceneLoadingBehaviour;
        
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroying only the component still fires OnDestroy, which removes the subscriptions
            // just added.
            Destroy(this);
        }
        
        scoreText.text = "0";
        
    }

    private void OnDestroy()
    {
        BubbleBehaviour.bubbleDropped -= IncreaseScore;
        UIManager.newSceneLoaded -= SceneLoadingBehaviour;
    }

    private void GameOver()
    {
        UIManager.Instance.UnloadScene("City");
    }

    void IncreaseScore(bool success)
    {
        // Every raised event adds one, whatever the flag's value.
        score += 1;
        scoreText.text = score.ToString();
    }
    private void SceneLoadingBehaviour(string sceneName)
    {
        if (sceneName == openSceneName || sceneName == "SampleScene")
        {
            GetComponent<CanvasGroup>().alpha = 1;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        else
        {
            GetComponent<CanvasGroup>().alpha = 0;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
    }
    void Start()
    {
        // Initialize timer state
        _timeRemaining = startTime;
        _timerRunning  = true;
        UpdateDisplay(_timeRemaining);
    }

    void Update()
    {
        if (_timerRunning && _timeRemaining > 0f)
        {
            _timeRemaining -= Time.deltaTime;
            // Overshooting zero is clamped and stops the timer, so each expiry calls GameOver
            // once.
            if (_timeRemaining < 0f)
            {
                _timeRemaining = 0f;
                _timerRunning  = false;
                GameOver();
            }
            UpdateDisplay(_timeRemaining);
        }
    }

    private void UpdateDisplay(float time)
    {
        // For example, 75.4 s gives 1 minute and 15 seconds, shown as 01:15; fractions are
        // floored.
        int minutes = Mathf.FloorToInt(time / 60f);
        int seconds = Mathf.FloorToInt(time % 60f);

        timerText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    public void AddTime(float amount)
    {
        _timeRemaining += amount;
        // Adding time after expiry restarts the countdown, which can then reach GameOver again.
        if (_timeRemaining > 0f && !_timerRunning)
        {
            _timerRunning = true;
        }
    }

    public void RemoveTime(float amount)
    {
        _timeRemaining -= amount;
        if (_timeRemaining < 0f)
        {
            _timeRemaining = 0f;
            _timerRunning  = false;
            GameOver();
        }
    }

    public void PauseTimer()
    {
        _timerRunning = false;
    }

    public void ResumeTimer()
    {
        // Resuming with no time left does nothing.
        if (_timeRemaining > 0f)
        {
            _timerRunning = true;
        }
    }
    
}
