using UnityEngine;

/// <summary>
/// Marks a bubble hanging from a rope and links it back to its controller.
/// </summary>
public class ConnectedBubble : MonoBehaviour
{
    public BubbleController bubbleController;

    private bool hasBeenDestroyed = false;

    private void OnEnable()
    {
        // Resets on re-enable because the preplaced bubble is toggled, not recreated.
        hasBeenDestroyed = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        
    }
}
