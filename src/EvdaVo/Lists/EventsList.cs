/*
 * A component whose Start does nothing.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using EvdaVo.Database;

namespace EvdaVo.Lists
{
    public class EventsList : MonoBehaviour
    {
        private void Start()
        {
        }
    }
}
