using UnityEngine;

public class ThirdPersonCameraFollow : MonoBehaviour
{
    [Header("Target Settings")]
    public Transform bubbleTransform;

    [Header("Camera Distance & Height")]
    public float distance = 5f;
    public float height = 2f;

    [Header("Orbit Controls")]
    public float rotationSpeed = 3f;   // Horizontal speed
    public float verticalSpeed = 3f;   // Vertical speed
    public float minYAngle = -20f;
    public float maxYAngle = 60f;

    [Header("Follow Smoothness")]
    public float followSmoothSpeed = 10f;

    /// <summary>
    /// Orbit angles in degrees, both starting at 0.
    /// </summary>
    float currentX;  // Horizontal angle
    float currentY;  // Vertical angle

    void Start()
    {
        if (!bubbleTransform)
            Debug.LogWarning("CameraFollow: No bubbleTransform assigned!");

        // Locking keeps mouse deltas coming without the cursor leaving the window. UnloadScene
        // releases it.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        // Mouse input
        float mouseX = Input.GetAxis("Mouse X");
        float mouseY = Input.GetAxis("Mouse Y");

        // Update angles
        currentX += mouseX * rotationSpeed;
        currentY -= mouseY * verticalSpeed; // Invert for natural orbit
        // Only pitch is clamped. Yaw may grow without bound, which Quaternion.Euler handles.
        currentY = Mathf.Clamp(currentY, minYAngle, maxYAngle);
    }

    void LateUpdate()
    {
        if (!bubbleTransform) return;

        //Creates rotation using euler angles
        Quaternion rotationEuler = Quaternion.Euler(currentY, currentX, 0);

        //Move the camera position relative to the bubble
        Vector3 desiredCameraPos = bubbleTransform.position + (rotationEuler * new Vector3(0, 0, -distance)) + (Vector3.up * height);
        // Moves a fraction of the gap each frame: 10 × 0.016 = 0.16. A factor above 1 clamps to a
        // snap.
        transform.position = Vector3.Lerp(transform.position, desiredCameraPos, followSmoothSpeed * Time.deltaTime);

        //Have camera look at bubble
        transform.LookAt(bubbleTransform.position + Vector3.up * 0.5f);

        //Rotate bubble (and innerBubble child) to match horizontal rotation only
        Quaternion bubbleRotation = Quaternion.Euler(0, currentX, 0);
        // The camera yaw also drives the bubble's facing, so both turn together.
        bubbleTransform.rotation = Quaternion.Slerp(bubbleTransform.rotation, bubbleRotation, Time.deltaTime * followSmoothSpeed);
    }
}
