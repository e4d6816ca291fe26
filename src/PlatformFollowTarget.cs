/*
 * Each frame copies the target's x and z while holding height fixed at yOffset.
 */
using UnityEngine;

public class PlatformFollowTarget : MonoBehaviour
{
    [SerializeField]
    private Transform target;
    public float yOffset;

    void Update()
    {
        transform.position = new Vector3(target.transform.position.x, yOffset, target.transform.position.z);
    }
}
