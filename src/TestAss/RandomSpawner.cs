/*
 * Spawns a networked prefab at a random point in a rectangle around this object every
 * spawnInterval seconds, on the server only. Spawned objects are kept in a list with the oldest
 * first. Once the list reaches maxObjects, the oldest entry is removed and destroyed before the
 * next spawn. RemoveFromList lets objects that are destroyed elsewhere leave the list.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class RandomSpawner : NetworkBehaviour
{
    public GameObject prefabToSpawn;
    public Vector2 spawnAreaSize = new Vector2(10f, 10f);
    public float spawnInterval = 30f;
    public int maxObjects = 30;

    private float timer;
    private List<GameObject> spawnedObjects = new List<GameObject>();

    void Update()
    {
        if (!isServer) return;

        timer += Time.deltaTime;

        if (timer >= spawnInterval)
        {
            // Resetting to zero rather than subtracting drops any overshoot, so each interval runs
            // slightly longer than spawnInterval.
            timer = 0f;
            SpawnObject();
        }
    }

    void SpawnObject()
    {
        if (spawnedObjects.Count >= maxObjects)
        {
            if (spawnedObjects.Count > 0)
            {
                GameObject oldObject = spawnedObjects[0];
                spawnedObjects.RemoveAt(0);

                NetworkServer.Destroy(oldObject);
            }
        }

        // Example: a 10 by 10 area picks x and z in the range -5 to 5 around this object, and y
        // stays at this object's height.
        Vector3 randomPosition = new Vector3(
            Random.Range(-spawnAreaSize.x / 2f, spawnAreaSize.x / 2f),
            0f,
            Random.Range(-spawnAreaSize.y / 2f, spawnAreaSize.y / 2f)
        ) + transform.position;

        GameObject obj = Instantiate(prefabToSpawn, randomPosition, Quaternion.identity);
        spawnedObjects.Add(obj);

        NetworkServer.Spawn(obj);
    }

    public void RemoveFromList(GameObject objectToRemove)
    {
        if (spawnedObjects.Contains(objectToRemove))
        {
            spawnedObjects.Remove(objectToRemove);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(transform.position, new Vector3(spawnAreaSize.x, 0.1f, spawnAreaSize.y));
    }
}
