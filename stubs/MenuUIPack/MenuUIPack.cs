// Stand-in for the Zone menu UI pack (Michsky.UI.Zone): the blur, the timed action and the main panel
// switcher the menu scripts call. Plain stand-in; nothing is drawn.
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Global namespace: EvdaVo.Menu.MenuManager uses it without importing Michsky.UI.Zone.</summary>
public class BlurManager : MonoBehaviour
{
    public void BlurOutAnim() { }
}

namespace Michsky.UI.Zone
{
    /// <summary>StartIEnumerator waits timer seconds (as a coroutine), then invokes timerAction.</summary>
    public class TimedAction : MonoBehaviour
    {
        public float timer = 4f;
        public UnityEvent timerAction = new UnityEvent();

        public void StartIEnumerator() => StartCoroutine(WaitAndInvoke());

        IEnumerator WaitAndInvoke()
        {
            yield return new WaitForSeconds(timer);
            timerAction.Invoke();
        }
    }

    /// <summary>Switches the main panels; the host's show reads CurrentPanelIndex.</summary>
    public class MainPanelManager : MonoBehaviour
    {
        public int CurrentPanelIndex { get; private set; }

        public void PanelAnim(int newPanel) => CurrentPanelIndex = newPanel;
    }
}
