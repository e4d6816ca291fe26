/*
 * Keeps one UIManager reachable through a static field and handles additive scene loading and
 * unloading. Loading runs as a coroutine that waits for the async load to finish, makes that scene
 * active, then raises newSceneLoaded with its name; unloading frees the cursor and raises the
 * event for UI and Highscore.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance;
    public static event Action<string> newSceneLoaded;
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroy(this) removes only this component; its GameObject stays.
            Destroy(this);
        }
    }
    public void QuitGame()
    {
        Application.Quit();
    }
    public void UnloadScene(string sceneName)
    {
        SceneManager.UnloadSceneAsync(sceneName);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        newSceneLoaded?.Invoke("UI");
        newSceneLoaded?.Invoke("Highscore");
    }
    public void LoadScene(string sceneName)
    {
        Debug.Log(sceneName);
        StartCoroutine(LoadYourAsyncScene(sceneName));
    }
    //Reference- https://docs.unity3d.com/ScriptReference/AsyncOperation-allowSceneActivation.html
    IEnumerator LoadYourAsyncScene(string sceneName)
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        while (!asyncLoad.isDone)
        {
            yield return null;
        }
        // SetActiveScene needs the scene fully loaded, hence the wait loop above.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
        newSceneLoaded?.Invoke(sceneName);
    }

}
