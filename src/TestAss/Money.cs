/*
 * Holds an amount of money and draws a yellow gizmo sphere when selected.
 */
using UnityEngine;

public class Money : MonoBehaviour
{
    public float amount = 10f;
    
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, 0.5f);
    }
}
