/*
 * Moves the player into the World scene for a given event. Teleport(evnt) stores the event and
 * starts a coroutine. The coroutine shows WorldGenerator's loader with its spinner and waits half
 * a second. It then unlocks the cursor, replaces DataController's selections with the event and
 * its festival, and loads World in single mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvdaVo.Models;
using EvdaVo.Database;
using UnityEngine.SceneManagement;
using ControlFreak2;

namespace EvdaVo.Components
{

    public class GlobalTeleporter : MonoBehaviour
    {
        [SerializeField]
        string To;

        Models.Event _event;

        public void Teleport (Models.Event evnt)
        {
            _event = evnt;
            StartCoroutine(Teleport());
        }


        IEnumerator Teleport()
        {
            Debug.Log("Entering the Global teleporter");

            // A null event logs and stops before the loader appears, so nothing is changed.
            if (_event == null)
            {
                Debug.Log("Invalid teleporter, exiting");
                yield break;
            }

            EvdaVo.WorldGenerator.Instance._loader.SetActive(true);

            var content = EvdaVo.WorldGenerator.Instance._loader.transform.Find("Content");

            yield return null;

            if (content != null)
            {
                var spinner = content.Find("Circle Spinner");

                if (spinner != null)
                {
                    spinner.gameObject.GetComponent<Animator>().Play("Circle Spinner");
                }
            }

            yield return new WaitForSeconds(0.5f);

            CFCursor.lockState = CursorLockMode.None;

            // The reset runs first so the festival and event set below are not cleared. With no
            // FestivalId the festival stays as the reset left it; an id with no matching record
            // sets it to null.
            DataController.Instance.ResetSelections();

            if (!string.IsNullOrEmpty(_event.FestivalId))
            {
                DataController.Instance._selectedFestival = DataController.Instance.festivals.Records.Find(f => f.Id == _event.FestivalId);
            }

            DataController.Instance._selectedEvent = _event;

            SceneManager.LoadScene("World");
        }
    }
}
