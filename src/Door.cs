/*
 * Draws editor gizmos: a green unit cube at the door and a red 2-unit line forward.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawCube(transform.position, Vector3.one);

        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * 2);
    
    }
}
