using Mirror;
using System.Collections;
using UnityEngine;

public class JumpPad : NetworkBehaviour
{
    [SyncVar] private float throwForce;
    [SyncVar] private float effectRadius;
    [SyncVar] private bool isActive;

    private float lifetime = 60f;

    private bool hasLanded;
    private float landTime;
    private Rigidbody rb;
    private bool isSticking;

    private float spawnTime; // Время спавна объекта

    public AudioClip[] abilitySounds;


    private bool isDestroying = false;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Each peer records its own spawn time; only the server's copy decides when the 60-second
        // lifetime ends.
        spawnTime = Time.time; // Сохраняем время спавна
    }

    public void Initialize(float force, float radius)
    {
        throwForce = force;
        effectRadius = radius;
    }

    public void Activate()
    {
        isActive = true;
        // Setting isSticking here stops the landing timer in Update and OnCollisionEnter from
        // activating the pad a second time.
        isSticking = true; // Устанавливаем флаг, что джамппад уже активирован и не будет мешать игроку

        if (isServer)
        {
            RpcActivate();
        }
    }


    [ClientRpc]
    private void RpcActivate()
    {
        isActive = true; // Синхронизируем состояние активации на всех клиентах
        isSticking = true; // Синхронизируем флаг залипания

        if (rb != null && !rb.isKinematic)
        {
            rb.isKinematic = true; // Делаем кинематическим, чтобы физика больше не двигала джамппад
            rb.velocity = Vector3.zero; // Останавливаем движение
        }
    }



    void Update()
    {
        // Проверяем таймер на сервере (только сервер управляет уничтожением)
        if (isServer && Time.time - spawnTime >= lifetime)
        {
            // Запускаем корутину для уничтожения с учетом проигрывания звука
            StartCoroutine(DestroyAfterSound());
            // After the lifetime ends this branch runs every frame; repeated coroutine starts exit
            // at once because isDestroying is already set.
            return; // Прерываем дальнейшее выполнение Update
        }

        // Остальная логика Update
        if (hasLanded && !isActive && !isSticking)
        {
            landTime += Time.deltaTime;

            // A landed pad waits 0.1 s of accumulated frame time before sticking, about six frames
            // at 60 fps.
            if (landTime >= 0.1f)
            {
                StickToGround();
            }
        }
    }



    void OnTriggerEnter(Collider other)
    {
        // Проверяем, активен ли джамппад и не в процессе ли он уничтожения
        if (!isActive || isDestroying) return;

        // Проверяем, есть ли у игрока компонент Rigidbody
        if (other.attachedRigidbody != null && other.CompareTag("Player"))
        {
            // Применяем силу вверх к игроку
            Vector3 forceDirection = Vector3.up;
            // The impulse is applied on every peer where the trigger fires; only the server
            // removes the pad.
            other.attachedRigidbody.AddForce(forceDirection * throwForce, ForceMode.Impulse);

            if (isServer) // Только серверная логика уничтожения
            {
                // Запускаем корутину, которая проигрывает звук и только потом удаляет объект
                StartCoroutine(DestroyAfterSound());
            }
        }
    }

    private IEnumerator DestroyAfterSound()
    {
        if (isDestroying) yield break; // Только первый триггер запустит это

        // Set before the first yield, so any later start of this coroutine stops at the check
        // above.
        isDestroying = true; // Устанавливаем флаг, чтобы скрипт больше не реагировал

        RpcPlayAbilitySound(); // Сервер сам проигрывает звук на всех клиентах: команду у чужого объекта он не примет

        // The pad stays in the scene for one second after the sound RPC, with its trigger ignored
        // through isDestroying.
        yield return new WaitForSeconds(1f);

        NetworkServer.Destroy(gameObject);
    }


    [Command]
    private void CmdPlayAbilitySound()
    {
        RpcPlayAbilitySound(); // Воспроизводим звук на всех клиентах
    }

    [ClientRpc]
    private void RpcPlayAbilitySound()
    {
        if (abilitySounds.Length > 0) // Проверка на наличие звуков
        {
            // Random.Range with int arguments excludes the upper bound, so the index always stays
            // inside the array.
            AudioSource.PlayClipAtPoint(abilitySounds[Random.Range(0, abilitySounds.Length)], transform.position);
        }
    }






    //Джампад включается после приземления и только потом работает, не отвлекая игрока
    private void OnCollisionEnter(Collision collision)
    {
        if (hasLanded || isSticking || isActive) return;

        // Player contact does not count as landing, so a pad that passes through a player keeps
        // flying.
        if (collision.gameObject.CompareTag("Player")) // Игнорируем коллизии с игроком
        {
            return;
        }
        hasLanded = true;
        landTime = 0f;
    }

    void StickToGround()
    {
        isSticking = true; // Устанавливаем флаг того, что джамппад начал "прилипать"
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.velocity = Vector3.zero;
        }
        isActive = true;
        // Only the server propagates activation; on a client this changes local state only.
        if (isServer)
        {
            RpcActivate(); // Активируем джамппад на всех клиентах
        }
    }

}
