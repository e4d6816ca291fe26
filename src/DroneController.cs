/*
 * Drives a rigidbody drone that hovers on a raycast spring and moves from the Horizontal and
 * Vertical axes relative to its own facing. Physics runs in FixedUpdate, while a tilt of the
 * separate visual child toward the input is smoothed in Update. The body's X and Z rotation stays
 * frozen, so only the visual leans. Entering or leaving a trigger tagged PickUpZone is broadcast
 * on the static isInPickupZone event.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class DroneController : MonoBehaviour
{
    [Header("Hover Settings")]
    public float hoverHeight = 2f;
    public float hoverForce = 50f;
    public float hoverDamp = 5f;
    public float raycastLength = 5f;

    [Header("Movement Settings")]
    public float moveSpeed = 5f;
    public float turnSpeed = 60f;
    public float maxHorizontalSpeed = 10f;
    public float tiltAngle = 15f;
    public float tiltSpeed = 5f;

    [Header("Tilt (Visual Only)")]
    public Transform hovercraftVisual;

    [Header("Physics Tuning")]
    public float linearDrag    = 1f;
    public float angularDrag   = 2f;
    
    public static event System.Action<bool> isInPickupZone;
    
    private Rigidbody rb;
    private float currentTiltX;
    private float currentTiltZ;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.useGravity = true;
        // These override whatever damping the Rigidbody had in the inspector.
        rb.linearDamping        = linearDrag;
        rb.angularDamping       = angularDrag;
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
    }
    void Update()
    {        

        float horizontalInput = Input.GetAxis("Horizontal"); 
        float verticalInput = Input.GetAxis("Vertical");

        float targetTiltX = verticalInput * tiltAngle;
        float targetTiltZ = -horizontalInput * tiltAngle;

        // Lerping by deltaTime times tiltSpeed eases toward the target; full forward input aims
        // for tiltAngle, 15 degrees by default.
        currentTiltX = Mathf.Lerp(currentTiltX, targetTiltX, Time.deltaTime * tiltSpeed);
        currentTiltZ = Mathf.Lerp(currentTiltZ, targetTiltZ, Time.deltaTime * tiltSpeed);

        if (hovercraftVisual)
        {
            hovercraftVisual.localRotation = Quaternion.Euler(currentTiltX, 0f, currentTiltZ);
        }
    }
    void FixedUpdate()
    {
        
        Ray ray = new Ray(transform.position, Vector3.down);
        if (Physics.Raycast(ray, out RaycastHit hit, raycastLength))
        {
            // This is a spring-damper. With hoverHeight 2, a hit at 1.5 and no vertical speed, the
            // force is 0.5 * 50 = 25 upward; above 2 it pulls down. With no ground within
            // raycastLength only gravity acts.
            float hoverError = (hoverHeight - hit.distance);
            float currentY = rb.linearVelocity.y;
            float upwardForce = (hoverError * hoverForce) - (currentY * hoverDamp);
            if (hit.distance <= raycastLength)
            {
                rb.AddForce(Vector3.up * upwardForce, ForceMode.Force);
            }
        }
 

        float h = Input.GetAxis("Horizontal"); 
        float v = Input.GetAxis("Vertical");   
        Vector3 fwd = transform.forward;
        Vector3 right = transform.right;
        Vector3 desiredMove = fwd * (v * moveSpeed) + right * (h * moveSpeed);
        desiredMove.y = rb.linearVelocity.y;
        // Horizontal velocity is replaced outright each step, so the drone stops as soon as input
        // ends; vertical velocity is kept for hover and gravity.
        rb.linearVelocity = desiredMove;

        Vector3 horizontalVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        // With default values full diagonal input gives about 7.07, under the cap of 10, so this
        // only limits speed when moveSpeed is raised.
        if (horizontalVelocity.sqrMagnitude > (maxHorizontalSpeed * maxHorizontalSpeed))
        {
            horizontalVelocity = horizontalVelocity.normalized * maxHorizontalSpeed;
            rb.linearVelocity =
                new Vector3(horizontalVelocity.x, rb.linearVelocity.y, horizontalVelocity.z);
        }
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PickUpZone"))
        {
            Debug.Log("Pick up zone active");
            isInPickupZone?.Invoke(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("PickUpZone"))
        {
            Debug.Log("Pick up zone inactive");
            isInPickupZone?.Invoke(false);
        }
    }
}
