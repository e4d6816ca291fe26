/*
 * Shows the main menu panel only when UIManager reports the MainMenu scene, and hides it with
 * input blocking off for any other scene. Start makes it visible without touching blocksRaycasts.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuUIManager : MonoBehaviour
{
    private string openSceneName = "MainMenu";
    
    private void Awake()
    {
        UIManager.newSceneLoaded += SceneLoadingBehaviour;
    }

    private void OnDestroy()
    {
        UIManager.newSceneLoaded -= SceneLoadingBehaviour;
    }

    private void Start()
    {
        GetComponent<CanvasGroup>().alpha = 1;
    }

    private void SceneLoadingBehaviour(string sceneName)
    {
        if (sceneName == openSceneName)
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
}
