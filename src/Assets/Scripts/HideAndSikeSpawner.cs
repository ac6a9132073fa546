using UnityEngine;
using System.Collections.Generic;
using Mirror;

public class HideAndSikeSpawner : NetworkBehaviour
{
    // Список спавнящихся объектов
    public List<GameObject> prefabsToSpawn; // Префабры объектов
    public int spawnCount = 50; // Количество спавнящихся объектов
    /// <summary>
    /// The area is centred on the spawner: x spans world X, y spans world Z, and height stays at
    /// the spawner's. A 10 by 10 area gives offsets from -5 to 5.
    /// </summary>
    public Vector2 spawnAreaSize = new Vector2(10f, 10f); // Размер области спавна

    /// <summary>
    /// Applied unchanged to every spawned object.
    /// </summary>
    public Vector3 spawnRotation = new Vector3(-90f, 0f, 0f); // Поворот

    private List<GameObject> spawnedObjects = new List<GameObject>();

    public override void OnStartServer()
    {
        base.OnStartServer();
        SpawnInitialObjects();
    }

    // Метод спавна объектов
    private void SpawnInitialObjects()
    {
        // Проверка список всех префабов
        if (prefabsToSpawn == null || prefabsToSpawn.Count == 0)
        {
            Debug.LogError("No prefabs assigned in HideAndSikeSpawner!");
            // Stops before the loop, since picking an index from an empty list would throw.
            return;
        }

        // Случайный спавн объектов
        for (int i = 0; i < spawnCount; i++)
        {
            SpawnRandomObject();
        }
    }

    // Метод спавна случайных объектов
    private void SpawnRandomObject()
    {
        // Случайный префаб из массива
        GameObject prefab = prefabsToSpawn[Random.Range(0, prefabsToSpawn.Count)];

        // Случайная позиция
        Vector3 randomPosition = new Vector3(
            Random.Range(-spawnAreaSize.x / 2, spawnAreaSize.x / 2),
            0f,
            Random.Range(-spawnAreaSize.y / 2, spawnAreaSize.y / 2)
        ) + transform.position; // Добавляем смещение к позиции спавнера

        // Случайный поворот
        Quaternion randomRotation = Quaternion.Euler(spawnRotation);

        // Создание и спавн объекта
        GameObject spawnedObject = Instantiate(prefab, randomPosition, randomRotation);
        spawnedObjects.Add(spawnedObject);
        // Only the server runs this, from OnStartServer; Spawn then replicates the instance to
        // connected clients.
        NetworkServer.Spawn(spawnedObject);
    }

    // Метод для удаления объекта после его уничтожения
    public void RemoveFromList(GameObject objectToRemove)
    {
        if (spawnedObjects.Contains(objectToRemove))
        {
            spawnedObjects.Remove(objectToRemove);
        }
    }

    // Добавляем визуализацию области спавна в окне Scene
    void OnDrawGizmosSelected()
    {
        //Визуализация коробки
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireCube(transform.position, new Vector3(spawnAreaSize.x, 0.1f, spawnAreaSize.y));
    }
}
