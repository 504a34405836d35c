/*
 * Rebuilds a list of event buttons from the EventsIds of the loaded festival whose Id matches the
 * given id. SetFestival resolves each id against the loaded events, keeps the events it finds in
 * EventsIds order and makes one ScrollButton for each. Neither the Hide flag nor access is checked
 * here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EvdaVo.Database;
using EvdaVo.Models;
using EvdaVo.Widgets;

namespace EvdaVo.Modals
{
    /// <summary>
    /// Event list for one festival that sets _selectedEvent and opens the World scene.
    /// </summary>
    public class EventsModal2 : MonoBehaviour
    {
        [SerializeField] Button closeButton;
        [SerializeField] GameObject scrollList;
        [SerializeField] GameObject scrollItem;
        [SerializeField] Festival festival;
        /// <summary>
        /// Cleared, with the buttons already listed, at each SetFestival call.
        /// </summary>
        public List<EvdaVo.Models.Event> events = new List<EvdaVo.Models.Event>();

        public void SetFestival(string id)
        {
            events.Clear();
            foreach (Transform child in scrollList.transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            // The id must match a loaded festival, because the found festival's EventsIds is read
            // straight away. Ids with no loaded event are dropped by the null check below.
            foreach (string eventId in DataController.Instance.festivals.Records.Find(f => f.Id == id).EventsIds)
            {
                EvdaVo.Models.Event evnt = DataController.Instance.events.Records.Find(e => e.Id == eventId);
                if (evnt != null)
                {
                    events.Add(evnt);
                }
            }

            foreach (EvdaVo.Models.Event evnt in events)
            {
                GameObject item = Instantiate(scrollItem);
                item.GetComponent<ScrollButton>().SetButton(evnt.NameTranslationId, evnt.DescriptionTranslationId, evnt.ThumbnailTranslationId);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position.
                item.transform.SetParent(scrollList.transform, false);

                item.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => HandleButtonClick(evnt));

            }
        }

        /// <summary>
        /// Only _selectedEvent is written; the festival and complex selections keep whatever they
        /// held before.
        /// </summary>
        private void HandleButtonClick(EvdaVo.Models.Event evnt)
        {
            DataController.Instance._selectedEvent = evnt;
            SceneManager.LoadScene("World");
        }
    }
}
