/*
 * Waits 0.01 seconds after Start, then switches the ContentSizeFitter on the same object off and
 * on so it lays itself out again, and then removes this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Michsky.UI.Zone {

    public class ContentSizeFitterFix : MonoBehaviour
    {
        ContentSizeFitter ctf;

        void Start()
        {
            ctf = gameObject.GetComponent<ContentSizeFitter>();
            StartCoroutine(ExecuteAfterTime(0.01f));
        }

        IEnumerator ExecuteAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            ctf.enabled = false;
            ctf.enabled = true;
            StopCoroutine(ExecuteAfterTime(0.01f));
            Destroy(this);
        }
    }
}
