/*
 * Rolls a physics ball from keyboard input and keeps the main camera orbiting behind it. Each
 * frame, mouse X is added to a yaw angle that rotates the follow target, the main camera is placed
 * behind and above the ball and aimed at it, and jump input is checked. Each physics step, the
 * movement axes become a force along the target's flattened forward and right, and velocity is
 * then capped at maxSpeed. Movement direction therefore follows the yaw set in Update.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RollingBallController : MonoBehaviour
{
    [Header("Movement Settings")]
    [Tooltip("Force applied to move the ball.")]
    public float moveForce = 10.0f;

    [Tooltip("Force multiplier for jumping.")]
    public float jumpForce = 5.0f;

    [Tooltip("Maximum speed for the ball's velocity (optional).")]
    public float maxSpeed = 10.0f;

    [Header("Camera Settings")]
    [Tooltip("The transform of the camera or camera target to pivot around.")]
    public Transform cameraFollowTarget;

    [Tooltip("Vertical offset for the camera from the ball.")]
    public float cameraHeight = 2.0f;

    [Tooltip("Distance behind the ball for the camera.")]
    public float cameraDistance = 4.0f;

    [Tooltip("Controls the mouse sensitivity for rotating around the player.")]
    public float rotationSpeed = 2.0f;

    private Rigidbody rb;
    /// <summary>
    /// Yaw in degrees that keeps growing or shrinking with mouse X times rotationSpeed and is never
    /// wrapped.
    /// </summary>
    private float currentRotationX = 0f;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        HandleCameraRotation();
        // Checked in Update because GetButtonDown is true only for the frame of the press, which a
        // physics step might miss.
        HandleJump();
    }

    void FixedUpdate()
    {
        HandleMovement();
        LimitMaxSpeed();
    }

    private void HandleMovement()
    {
        float moveHorizontal = Input.GetAxis("Horizontal");
        float moveVertical = Input.GetAxis("Vertical");

        // Calculate movement direction relative to camera
        Vector3 forward = cameraFollowTarget ? cameraFollowTarget.forward : Vector3.forward;
        Vector3 right = cameraFollowTarget ? cameraFollowTarget.right : Vector3.right;

        // Flatten vectors onto XZ plane
        forward.y = 0f;
        right.y = 0f;
        forward.Normalize();
        right.Normalize();

        // Diagonal input (1,1) gives length 1 instead of about 1.41. With no input the vector is
        // zero, so no force is added.
        Vector3 movementDirection = (forward * moveVertical + right * moveHorizontal).normalized;

        rb.AddForce(movementDirection * moveForce);
    }

    private void LimitMaxSpeed()
    {
        // The cap covers all axes, so a fall at (0,-12,0) with maxSpeed 10 becomes (0,-10,0).
        if (rb.linearVelocity.magnitude > maxSpeed)
        {
            rb.linearVelocity = rb.linearVelocity.normalized * maxSpeed;
        }
    }

    private void HandleJump()
    {
        if (Input.GetButtonDown("Jump") && IsGrounded())
        {
            rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
        }
    }

    private bool IsGrounded()
    {
        // A ray from the center of length radius plus 0.1 finds ground up to 0.1 below the ball's
        // unscaled bottom.
        float radius = GetComponent<SphereCollider>().radius + 0.1f;
        return Physics.Raycast(transform.position, Vector3.down, radius);
    }

    private void HandleCameraRotation()
    {
        float rotX = Input.GetAxis("Mouse X");
        float rotY = Input.GetAxis("Mouse Y");

        // Use rotX only for horizontal camera rotation
        currentRotationX += rotX * rotationSpeed;

        // Keep vertical rotation minimal or ignored to prevent flipping
        if (cameraFollowTarget)
            cameraFollowTarget.rotation = Quaternion.Euler(0f, currentRotationX, 0f);

        // Update camera position based on rotation
        UpdateCameraPosition();
    }

    private void UpdateCameraPosition()
    {
        if (!cameraFollowTarget)
            return;

        // Calculate camera position
        Vector3 offset = -cameraFollowTarget.forward * cameraDistance + Vector3.up * cameraHeight;
        Vector3 desiredPosition = transform.position + offset;

        // Update camera position
        Camera.main.transform.position = desiredPosition;
        Camera.main.transform.LookAt(transform.position);
    }
}
