/*
 * Floats an object upward in a loop. It rises at speed until its world height reaches a random
 * target between minHeight and maxHeight, then jumps back to its starting height, picks a new
 * target and plays its AudioSource.
 */
using UnityEngine;

public class RandomBubbleBehaviour : MonoBehaviour
{
    [Header("Movement Settings")]
    [Tooltip("How fast the bubble moves upwards.")]
    public float speed = 2f;

    [Header("Height Settings")]
    [Tooltip("Minimum height the bubble can reach before resetting.")]
    public float minHeight = 50f;

    [Tooltip("Maximum height the bubble can reach before resetting.")]
    public float maxHeight = 100f;
    

    private float targetHeight;
    private float startY;

    void Start()
    {
        startY = transform.position.y;
        SetRandomTargetHeight();
    }

    void Update()
    {
        // Translate defaults to local space, so a rotated object rises along its own up axis while
        // the reset check uses world height.
        transform.Translate(Vector3.up * (speed * Time.deltaTime));
        
        if (transform.position.y >= targetHeight)
        {
            Vector3 newPosition = transform.position;
            newPosition.y = startY;
            transform.position = newPosition;
            SetRandomTargetHeight();
            GetComponent<AudioSource>().Play();
        }
    }

    private void SetRandomTargetHeight()
    {
        targetHeight = Random.Range(minHeight, maxHeight);
    }
}
