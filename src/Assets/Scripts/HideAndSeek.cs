using Mirror;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class HideAndSeek : NetworkBehaviour
{
    [Header("Teleport Points")]
    [SerializeField] private Transform seekersSpawnPoint;
    [SerializeField] private Transform hidersSpawnPoint;
    [SerializeField] private float spawnRadius = 3f;

    // Списки игроков внутри триггера
    private HashSet<NetworkIdentity> playersInTrigger = new HashSet<NetworkIdentity>();

    // Метод срабатывает, когда игрок входит в триггер зону
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && other.TryGetComponent(out NetworkIdentity playerIdentity))
        {
            // Добавляем игрока в список
            playersInTrigger.Add(playerIdentity);

            // Проверяем, все ли игроки в триггер зоне
            CheckAllPlayers();
        }
    }

    // Метод срабатывает, когда игрок выходит из триггер зоны
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && other.TryGetComponent(out NetworkIdentity playerIdentity))
        {
            // Убираем игрока из списка
            playersInTrigger.Remove(playerIdentity);
        }
    }

    // Проверяем, находятся ли все игроки в триггере
    private void CheckAllPlayers()
    {
        playersInTrigger.RemoveWhere(player => player == null); // отключившиеся игроки не выходят из триггера
        if (playersInTrigger.Count == NetworkManager.singleton.numPlayers)
        {
            TeleportPlayers();
        }
    }

    // Телепортируем всех игроков в случайные точки
    private void TeleportPlayers()
    {
        // Преобразуем playersInTrigger из HashSet в List
        List<NetworkIdentity> playersList = playersInTrigger.ToList();

        // Выбираем случайного игрока, который будет искать
        NetworkIdentity seeker = playersList[Random.Range(0, playersList.Count)];

        foreach (NetworkIdentity playerIdentity in playersList)
        {
            // Находим компоненты игроков
            HideSikeManager manager = playerIdentity.GetComponent<HideSikeManager>();
            if (manager != null)
            {
                // Игрок начал игру
                manager.GameStart = true;

                // Устанавливаем роль игроку (выбранный становится ищущим)
                manager.seek = playerIdentity == seeker;
            }

            // Случайная точка для спавна в зависимости от роли
            Vector3 randomPosition = playerIdentity == seeker ? seekersSpawnPoint.position : hidersSpawnPoint.position;
            randomPosition += Random.insideUnitSphere * spawnRadius;
            randomPosition.y = playerIdentity == seeker ? seekersSpawnPoint.position.y : hidersSpawnPoint.position.y; // Высота фиксирована от точки спавна

            // Телепортируем игрока
            TeleportPlayer(playerIdentity.gameObject, randomPosition);
        }

        // Сбрасываем список после телепортации
        playersInTrigger.Clear();
    }

    // Метод для телепортации игроков, выполняется только на сервере
    [Server]
    private void TeleportPlayer(GameObject playerObj, Vector3 position)
    {
        // Устанавливаем новую позицию игрока на сервере
        playerObj.transform.position = position;

        // Синхронизируем позицию на всех клиентах
        RpcTeleportPlayer(playerObj, position);
    }

    // Метод RPC для синхронизации телепортации между клиентами
    [ClientRpc]
    private void RpcTeleportPlayer(GameObject playerObj, Vector3 position)
    {
        // Обновляем позицию игрока на клиенте
        playerObj.transform.position = position;
    }
}
