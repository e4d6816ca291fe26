/*
 * Manages a chain of ropes, each hanging one carried bubble below the previous one, capped at
 * maxAmountOfBubbles. AddBubble appends a rope from ropeControllerPrefab. RemoveBubble takes off
 * the last rope, and ThrowBubble launches a free bubble from the last rope's end before removing
 * that rope. Space adds a bubble while the drone reports being in a pickup zone and throws
 * otherwise, while K always adds. The pickup flag follows DroneController's static isInPickupZone
 * event, subscribed in Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class BubbleController : MonoBehaviour
{
    public float standardRopeSectionLength = 1f;

    public int amountOfBubbles = 1;
    public int maxAmountOfBubbles = 3;//Player stat

    /// <summary>
    /// Ordered top to bottom; the last entry is the lowest rope and the only one ever added or
    /// removed.
    /// </summary>
    private List<RopeControllerRealistic> ropeControllers = new List<RopeControllerRealistic>();

    [SerializeField] private float bubbleSpeedMultiplier = 2f;
    [SerializeField] private float bubbleGravity = -2f;

    [FormerlySerializedAs("ropeController")] [SerializeField] private GameObject ropeControllerPrefab;
    public GameObject bubblePrefab;
    public Transform whatRopeIsConnectedTo;
    public Transform whatIsConnectedToRope;

    private bool isInPickupZone;
    
    void Awake()
    {
        DroneController.isInPickupZone += ChangePickupStatus;
    }

    private void OnDestroy()
    {
        DroneController.isInPickupZone -= ChangePickupStatus;
    }

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < amountOfBubbles; i++)
        {
            AddBubble();
        }
    }

    public void AddBubble()
    {
        // Start also goes through this check, so an amountOfBubbles above the cap yields only
        // maxAmountOfBubbles ropes.
        if (ropeControllers.Count >= maxAmountOfBubbles)
        {
            return;
        }

        GameObject ropeController = Instantiate(ropeControllerPrefab, transform.position, Quaternion.identity);

        ropeController.transform.SetParent(this.transform);

        RopeControllerRealistic rope = ropeController.GetComponent<RopeControllerRealistic>();

        // The first rope reuses and activates the scene's whatIsConnectedToRope with a fixed 0.5
        // section length. Later ropes hang from the previous rope's end object, get a fresh clone
        // of it as their own end, and use standardRopeSectionLength.
        if (ropeControllers.Count < 1)
        {
            rope.whatTheRopeIsConnectedTo = whatRopeIsConnectedTo;
            rope.whatIsHangingFromTheRope = whatIsConnectedToRope;
            whatIsConnectedToRope.gameObject.SetActive(true);
            rope.ropeSectionLength = 0.5f;
        }
        else
        {
            rope.whatTheRopeIsConnectedTo = ropeControllers[ropeControllers.Count - 1].whatIsHangingFromTheRope;

            Transform newRopeEnd = Instantiate(
                ropeControllers[ropeControllers.Count - 1].whatIsHangingFromTheRope,
                transform.position,
                Quaternion.identity
            );

            rope.whatIsHangingFromTheRope = newRopeEnd;
            rope.ropeSectionLength = standardRopeSectionLength;
        }

        // Every end object needs a ConnectedBubble for this line to work; a clone carries the
        // components of the object it copies.
        rope.whatIsHangingFromTheRope.GetComponent<ConnectedBubble>().bubbleController = this;

        ropeControllers.Add(rope);
    }

    public void ThrowBubble()
    {
        if (ropeControllers.Count > 0)
        {
            GameObject thrownBubble = Instantiate(bubblePrefab, ropeControllers[ropeControllers.Count - 1].whatIsHangingFromTheRope.transform.position,
                ropeControllers[ropeControllers.Count - 1].whatIsHangingFromTheRope.transform.rotation);


            // Horizontal speed is the x and z of the lowest rope's first section velocity times
            // bubbleSpeedMultiplier. Vertical speed is -bubbleGravity, so the default -2 launches
            // at 2 upward.
            Vector3 throwForce = new Vector3(ropeControllers[ropeControllers.Count - 1].allRopeSections[0].vel.x * bubbleSpeedMultiplier, -1 * bubbleGravity,
                ropeControllers[ropeControllers.Count - 1].allRopeSections[0].vel.z * bubbleSpeedMultiplier);


            thrownBubble.GetComponent<Rigidbody>().linearVelocity = throwForce;
        }

        // This runs even with no ropes, in which case RemoveBubble just returns.
        RemoveBubble();
    }

    public void RemoveBubble()
    {
        if (ropeControllers.Count < 1)
        {
            return;
        }

        RopeControllerRealistic ropeToRemove = ropeControllers[ropeControllers.Count - 1];

        ropeControllers.Remove(ropeToRemove);
        // Only clones are destroyed; the original end object is deactivated so the next first rope
        // can reactivate it.
        if (ropeToRemove.whatIsHangingFromTheRope != whatIsConnectedToRope)
        {
            Destroy(ropeToRemove.whatIsHangingFromTheRope.gameObject);
            
        }
        else
        {
            ropeToRemove.whatIsHangingFromTheRope.gameObject.SetActive(false);
            
        }

        DestroyImmediate(ropeToRemove.gameObject);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (isInPickupZone)
            {
                AddBubble();
            }
            else
            {
                ThrowBubble();
            }
        }
        else if (Input.GetKeyDown(KeyCode.K))
        {
            AddBubble();
        }
    }

    private void ChangePickupStatus(bool status)
    {
        isInPickupZone = status;
    }
}
