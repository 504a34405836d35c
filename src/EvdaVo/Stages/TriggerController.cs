/*
 * Turns a scene object into an invisible trigger zone and reports, by the object's name, when
 * something enters or leaves it, after a short delay.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EvdaVo.Stages
{
    public class TriggerController : MonoBehaviour
    {
        public event Action<string> StageTriggerEnter;
        public event Action<string> StageTriggerExit;

        private void Awake()
        {
            if (gameObject.GetComponent<MeshRenderer>() != null)
            {
                Destroy(gameObject.GetComponent<MeshRenderer>());
            }

            // An existing box or mesh collider is kept as it is, so its trigger setting comes from
            // the scene.
            if (gameObject.GetComponent<BoxCollider>() == null && gameObject.GetComponent<MeshCollider>() == null)
            {
                var boxCollider = gameObject.AddComponent<BoxCollider>();
                boxCollider.isTrigger = true;
            }
        }

        private IEnumerator OnTriggerEnter(Collider other)
        {
            yield return new WaitForSeconds(0.2f);
            StageTriggerEnter?.Invoke(gameObject.name);
        }

        private IEnumerator OnTriggerExit(Collider other)
        {
            // Same 0.2 s wait as entry, so a paired enter and exit keep their order.
            yield return new WaitForSeconds(0.2f);
            StageTriggerExit?.Invoke(gameObject.name);
        }
    }
}
