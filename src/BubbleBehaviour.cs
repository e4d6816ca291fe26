/*
 * Pops a thrown bubble on its first trigger contact with anything not tagged Player. A DropZone
 * hit first raises bubbleDropped(true); every pop then plays the bubble's AudioSource and destroys
 * the bubble a second later.
 */
using System.Collections;
using UnityEngine;

public class BubbleBehaviour : MonoBehaviour
{
    public static event System.Action<bool> bubbleDropped;

    private bool popping;

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("BubbleTriggered by: " + other.tag + other.name);
        if (popping)
        {
            return;
        }
        if (other.CompareTag("DropZone"))
        {
            Debug.Log("Trigger Success Event");
            bubbleDropped?.Invoke(true);

            StartCoroutine(PlaySoundThenDestroy());
        }
        else if (!other.CompareTag("Player"))
        {
            StartCoroutine(PlaySoundThenDestroy());
        }
    }
    private IEnumerator PlaySoundThenDestroy()
    {
        // This is set before the first yield, so any trigger during the one-second wait is already
        // ignored by the popping check.
        popping = true;
        GetComponent<AudioSource>().Play();
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
