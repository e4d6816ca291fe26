using UnityEngine;

/// <summary>
/// Scatters bubble copies at random over a 200 by 200 area, from 0 to 40 units high.
/// </summary>
public class BubbleSpawner : MonoBehaviour
{
    [SerializeField] private GameObject bubble;
    [SerializeField] private int amountOfBubbles = 50;
    
    void Start()
    {
        SpawnBubbles();
    }

    private void SpawnBubbles()
    {
        for (int i = 0; i < amountOfBubbles; i++)
        {
            float randomX = Random.Range(-100.0f, 100.0f); 
            float randomZ = Random.Range(-100.0f, 100.0f); 
            float randomY = Random.Range(0.0f, 40.0f);

            Vector3 spawnPosition = new Vector3(randomX, randomY, randomZ);
        
            Instantiate(bubble, spawnPosition, Quaternion.identity);
        }
    }
}
