/*
 * Controls a hovering rigidbody with two modes toggled by the left mouse button. In driving mode
 * FixedUpdate applies a raycast spring toward hoverHeight, pushes camera-relative movement and
 * leans the body toward the last move direction. In loading mode it only rotates back upright and
 * frees the cursor. Update lets Space and LeftShift raise or lower hoverHeight within its limits,
 * and Hover reads the new value on the next physics step.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class HoveringBubbleController : MonoBehaviour
{
    [Header("Hover Settings")]
    public float hoverHeight = 2.0f;    
    public float hoverSpring = 5.0f;    
    public float hoverDamp = 0.5f;      

    [Header("Dynamic Hover Height")]
    public float minHoverHeight = 1.0f;
    public float maxHoverHeight = 5.0f;  
    public float hoverAdjustSpeed = 1.0f;
    public LayerMask groundLayer;

    [Header("Movement Settings")]
    public float moveForce = 5.0f;         
    public float maxHorizontalSpeed = 5.0f;
    /// <summary>
    /// Public so the last force computed by Hover is visible; it is overwritten each physics step
    /// that finds ground.
    /// </summary>
    public float springForce;

    [Header("Leaning Settings")]
    public bool enableLeaning = true;
    public float maxLeanAngle = 15f;      
    public float leanSpeed = 5f;          

    /// <summary>
    /// Written by Move and read by LeanWithInputDir in the same physics step.
    /// </summary>
    private Vector3 lastMoveDir = Vector3.zero;

    [Header("Camera Reference")]
    [Tooltip("Assign the transform of the camera for camera-relative movement.")]
    public Transform cameraTransform;

    private Rigidbody rb;

    /// <summary>
    /// Starts false, and the cursor is not locked until SwitchLoadingMode first runs.
    /// </summary>
    private bool isLoadingVehicle;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.useGravity = true;
    }

    void Update()
    {
        AdjustHoverHeight();

        if (Input.GetMouseButtonDown(0))
        {
            SwitchLoadingMode(!isLoadingVehicle);
        }
    }

    void FixedUpdate()
    {
        if (!isLoadingVehicle)
        {
            Hover();
            Move();
            if (enableLeaning)
            {
                LeanWithInputDir();
            }
        }
        else
        {
            LeanUpright();
        }
    }

    public void SwitchLoadingMode(bool isLoading)
    {
        isLoadingVehicle = isLoading;

        if (isLoading)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private void AdjustHoverHeight()
    {
        float verticalInput = 0f;

        if (Input.GetKey(KeyCode.Space))
        {
            verticalInput += 1f;
        }
        if (Input.GetKey(KeyCode.LeftShift))
        {
            verticalInput -= 1f;
        }

        // Clamping only happens while a key is held, so an out-of-range inspector value stays
        // until adjusted. Holding Space for 0.5 s at speed 1 moves 2 to 2.5, and holding both keys
        // cancels out.
        if (!Mathf.Approximately(verticalInput, 0f))
        {
            hoverHeight += verticalInput * (hoverAdjustSpeed * Time.deltaTime);
            hoverHeight = Mathf.Clamp(hoverHeight, minHoverHeight, maxHoverHeight);
        }
    }

    private void Hover()
    {
        // The ray reaches twice the target height and only hits groundLayer; with hoverHeight 2
        // there is no lift above 4 m. At 3 m the error of -1 gives -5 - 0.5 * vy, pulling down.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, hoverHeight * 2f, groundLayer))
        {
            float currentHeight = hit.distance;
            
            float heightError = hoverHeight - currentHeight;
            
            float yVelocity = Vector3.Dot(rb.linearVelocity, Vector3.up);
            
            springForce = (heightError * hoverSpring) - (yVelocity * hoverDamp);
            
            rb.AddForce(Vector3.up * springForce, ForceMode.Force);
        }
    }

    private void Move()
    {
        float horizontalInput = Input.GetAxis("Horizontal");
        float verticalInput   = Input.GetAxis("Vertical");   

        Vector3 moveDir;

        if (cameraTransform == null)
        {
            moveDir = new Vector3(horizontalInput, 0f, verticalInput);
        }
        else
        {
            Vector3 forward = cameraTransform.forward;
            Vector3 right   = cameraTransform.right;
            forward.y = 0f;
            right.y   = 0f;
            // Flattening and renormalizing keeps movement on the ground plane even when the camera
            // pitches.
            forward.Normalize();
            right.Normalize();

            moveDir = (forward * verticalInput) + (right * horizontalInput);
        }

        // Any input past this small threshold becomes unit length, so partial stick input still
        // gets full moveForce; below it the near-zero vector is left as is.
        if (moveDir.sqrMagnitude > 0.001f)
        {
            moveDir.Normalize();
        }

        // Acceleration mode ignores the body's mass.
        rb.AddForce(moveDir * moveForce, ForceMode.Acceleration);

        lastMoveDir = moveDir;

        Vector3 horizontalVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        // Only the horizontal part is capped; vertical velocity is kept for hovering and gravity.
        if (horizontalVelocity.magnitude > maxHorizontalSpeed)
        {
            Vector3 limitedVel = horizontalVelocity.normalized * maxHorizontalSpeed;
            rb.linearVelocity = new Vector3(limitedVel.x, rb.linearVelocity.y, limitedVel.z);
        }
    }

    private void LeanUpright()
    {
        Quaternion upright = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
        transform.rotation = Quaternion.Slerp(transform.rotation, upright, Time.fixedDeltaTime * leanSpeed);
    }

    private void LeanWithInputDir()
    {
        // Easing upright first and then toward the lean target blends two Slerps per step.
        LeanUpright();

        Vector3 localMoveDir = transform.InverseTransformDirection(lastMoveDir);

        // Moving along the body's local forward gives 15 degrees of pitch by default; sideways
        // motion rolls with the opposite sign of local x.
        float pitch = localMoveDir.z * maxLeanAngle;   
        float roll  = -localMoveDir.x * maxLeanAngle; 

        float currentYaw = transform.eulerAngles.y;
        Quaternion targetRot = Quaternion.Euler(pitch, currentYaw, roll);

        // With the default 0.02 s physics step and leanSpeed 5, each step covers a tenth of the
        // remaining angle.
        transform.rotation = Quaternion.Slerp(
            transform.rotation,
            targetRot,
            Time.fixedDeltaTime * leanSpeed
        );
    }
}
