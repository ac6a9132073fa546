/*
 * Declares a networked component with no fields, methods or behavior.
 */
using Mirror;
using UnityEngine;

public class PickupItem : NetworkBehaviour
{
}
