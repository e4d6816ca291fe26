using UnityEngine;

public class SimplePendulum : MonoBehaviour
{
    [Header("Pendulum Setup")]
    public Transform pivot;

    public float ropeLength = 2f;

    [Header("Initial State")]
    [Tooltip("Starting angle (from vertical) in degrees. E.g., 10 means 10° to one side.")]
    public float initialAngleDeg = 10f;

    [Header("Physics")]
    [Tooltip("Gravity to use (default 9.81).")]
    public float gravity = 9.81f;

    [Tooltip("Damping factor (0 = no damping, 0.1 = light damping, etc.).")]
    [Range(0f, 1f)]
    public float angularDamping = 0f;

    // Internal State
    private float angle;            // Angle from vertical, in radians
    private float angularVelocity;  // Angular velocity in rad/s

    void Start()
    {
        if (!pivot)
        {
            Debug.LogError("Pivot not assigned. Disabling script.");
            enabled = false;
            return;
        }

        // Convert initial angle to radians
        angle = initialAngleDeg * Mathf.Deg2Rad;

        // Position the bob right away
        UpdateBobPosition();
    }

    /// <summary>
    /// Semi-implicit Euler: velocity is updated first, and the angle uses the new velocity. This
    /// keeps the swing from gaining energy when undamped.
    /// </summary>
    void FixedUpdate()
    {
        // 1) Compute angular acceleration
        //    For a simple pendulum about its pivot:
        //    angularAcceleration = -(gravity / ropeLength) * sin(angle)
        float angularAccel = -(gravity / ropeLength) * Mathf.Sin(angle);

        // 2) Update angular velocity
        angularVelocity += angularAccel * Time.fixedDeltaTime;

        // 3) Apply damping
        //    angularDamping=0 => no damping
        //    Higher => it loses energy
        angularVelocity *= (1f - angularDamping * Time.fixedDeltaTime);

        // 4) Update angle
        angle += angularVelocity * Time.fixedDeltaTime;

        // 5) Move bob in 2D (XY plane):
        UpdateBobPosition();
    }

    /// <summary>
    /// Positions this object (the bob) based on the current pendulum angle.
    /// Keeps it at a fixed distance (ropeLength) from pivot.
    /// </summary>
    private void UpdateBobPosition()
    {
        // For a pendulum rotating in the XY plane about the pivot:
        // offsetX = ropeLength * sin(angle)
        // offsetY = -ropeLength * cos(angle)
        // so that angle=0 => bob is directly below pivot.

        float offsetX = ropeLength * Mathf.Sin(angle);
        float offsetY = -ropeLength * Mathf.Cos(angle);

        // Overwrites the position every tick, so any other motion on this object is discarded. Z
        // always follows the pivot.
        transform.position = pivot.position + new Vector3(offsetX, offsetY, 0f);
    }
}
