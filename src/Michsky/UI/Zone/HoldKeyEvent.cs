/*
 * Calls holdAction on each frame the hotkey is down and releaseAction on each frame it is up, so
 * both fire repeatedly rather than only when the key changes state.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Michsky.UI.Zone {
    public class HoldKeyEvent : MonoBehaviour
    {
        [Header("KEY"), SerializeField]
        public KeyCode hotkey;

        [Header("KEY ACTION"), SerializeField]
        public UnityEvent holdAction;
        [SerializeField]
        public UnityEvent releaseAction;

        bool isOn = false;
        bool isHolding = false;

        void Update()
        {
            if (Input.GetKey(hotkey))
            {
                isHolding = true;
                isOn = false;
            }
            else
            {
                isHolding = false;
                isOn = true;
            }

            // Up and down are decided afresh each frame from Input.GetKey, so exactly one of the
            // two actions runs per Update.
            if (isOn == true && isHolding == false)
            {
                releaseAction.Invoke();
                isHolding = false;
                isOn = false;
            }
            else if (isOn == false && isHolding == true)
            {
                holdAction.Invoke();
                isHolding = true;
            }
        }
    }
}
