/*
 * Lets the local player mount or dismount the nearest bike. Each frame it looks for the closest
 * "Bike"-tagged object within mountDistance. Pressing interactKey sends that bike to the server in
 * a command. The server then chooses mounting or dismounting from the bike's current rider, so the
 * client never changes ride state itself.
 */
using Mirror;
using UnityEngine;

public class BikeInteraction : NetworkBehaviour
{
    [Header("Bike Interaction Settings")]
    public float mountDistance = 2f;
    public KeyCode interactKey = KeyCode.F;

    private GameObject currentBike;
    private PlayerController playerController;
    private Camera playerCamera;

    void Start()
    {
        playerController = GetComponent<PlayerController>();
        playerCamera = GetComponentInChildren<Camera>();
    }

    void Update()
    {
        // Only the owning client reads input and scans for bikes; remote copies of this player
        // skip all of it.
        if (!isLocalPlayer)
            return;

        // Ищем ближайший байк
        FindNearbyBike();

        // Взаимодействие с байком
        if (Input.GetKeyDown(interactKey))
        {
            if (currentBike != null)
            {
                Vector3 cameraForward = playerCamera.transform.forward;
                cameraForward.y = 0;
                CmdInteractWithBike(currentBike, cameraForward);
            }
        }
    }

    [Command]
    void CmdInteractWithBike(GameObject bikeObject, Vector3 cameraForward)
    {
        BikeController bike = bikeObject.GetComponent<BikeController>();
        if (bike == null)
            return;

        // A free bike is mounted by the caller, and an occupied bike is dismounted only when the
        // caller is its rider, so pressing the key beside someone else's bike does nothing.
        if (!bike.IsPlayerOnBike())
        {
            // Садимся на байк
            bike.MountPlayer(GetComponent<NetworkIdentity>());
        }
        else if (bike.GetPlayerOnBike() == GetComponent<NetworkIdentity>())
        {
            // Спрыгиваем с байка
            bike.DismountPlayer();
        }
    }

    void FindNearbyBike()
    {
        GameObject[] bikes = GameObject.FindGameObjectsWithTag("Bike");
        GameObject closestBike = null;
        float closestDistance = Mathf.Infinity;

        foreach (GameObject bike in bikes)
        {
            float distance = Vector3.Distance(transform.position, bike.transform.position);
            // Both bounds must hold: with mountDistance 2, a bike at 1.5 beats one at 1.8, while a
            // bike at 2.5 is ignored even if it is the only one.
            if (distance < mountDistance && distance < closestDistance)
            {
                closestDistance = distance;
                closestBike = bike;
            }
        }

        currentBike = closestBike;
    }

    /// <summary>
    /// Checks only the bike found by the last scan, so it is true only while the nearest bike in
    /// range has this player's identity as rider; with no bike in range it returns false.
    /// </summary>
    public bool IsOnBike()
    {
        if (currentBike != null)
        {
            BikeController bike = currentBike.GetComponent<BikeController>();
            if (bike != null && bike.GetPlayerOnBike() == GetComponent<NetworkIdentity>())
            {
                return true;
            }
        }
        return false;
    }
}
