/*
 * Stores the first SoundManager to wake in a static field for global access.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }
}
