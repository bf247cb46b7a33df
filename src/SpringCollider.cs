/*
 * Holds a collision radius and draws it as a green wire sphere when selected.
 */
using UnityEngine;
using VRM;

public class SpringCollider : MonoBehaviour
{
   public float radius = 0.5f;

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
