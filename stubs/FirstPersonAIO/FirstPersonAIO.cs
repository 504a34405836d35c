// Stand-in for the FirstPersonAIO first-person controller (global namespace, as its callers use it):
// only the two switches the scripts toggle; nothing moves headless. Plain stand-in.
using UnityEngine;

public class FirstPersonAIO : MonoBehaviour
{
    public bool playerCanMove = true;
    public bool enableCameraMovement = true;
}
