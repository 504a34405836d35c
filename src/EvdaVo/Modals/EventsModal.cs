/*
 * Lists the visible events of one festival or one complex that the user can access. On a click it
 * records the event and its context in DataController before loading the World scene.
 * SetupFestival or SetupComplex stores the owner, titles the modal with the owner's translated
 * name and appends one button per event, and makes no buttons while there is no current user.
 * HandleButtonClick reads the stored owner fields to decide which selection fields to set, so the
 * matching setup must run first.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EvdaVo.Database;
using EvdaVo.Models;
using Event = EvdaVo.Models.Event;
using EvdaVo.Widgets;

namespace EvdaVo.Modals
{
    public class EventsModal : MonoBehaviour
    {
        [SerializeField] TMP_Text _title;
        [SerializeField] GameObject _scrollButton;
        [SerializeField] GameObject _scrollList;
        /// <summary>
        /// Whichever of these is non-null at click time decides which selection fields a click
        /// writes; both are public and can be set from outside.
        /// </summary>
        public Festival _festival;
        public Complex _complex;

        public void SetupFestival(Festival festival)
        {
            _festival = festival;
            _title.text = LanguageManager.Instance.GetName(_festival.NameTranslationId);
            List<Event> events = DataController.Instance.events.Records.FindAll(e => e.FestivalId == festival.Id);

            // The title is already set when this check returns, so without a user the modal shows
            // a title but no new buttons.
            if (VMCurrentUser.Instance.vmUser == null) return;

            foreach (Event evnt in events)
            {
                if (!evnt.Hide && evnt.HasAccess())
                {
                    GameObject scrollButtonGO = Instantiate(_scrollButton, _scrollList.transform);
                    scrollButtonGO.name = festival.Code;
                    scrollButtonGO.GetComponent<ScrollButton>().SetButton(evnt.NameTranslationId, evnt.DescriptionTranslationId, evnt.ThumbnailTranslationId);
                    scrollButtonGO.transform.SetParent(_scrollList.transform, false);

                    // Each pass has its own evnt, so every listener sends its own event.
                    scrollButtonGO.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => HandleButtonClick(evnt));
                }
            }
        }

        public void SetupComplex(Complex complex)
        {
            _complex = complex;
            _title.text = LanguageManager.Instance.GetName(complex.NameTranslationId);
            List<Event> events = DataController.Instance.events.Records.FindAll(e => e.ComplexId == complex.Id);

            if (VMCurrentUser.Instance.vmUser == null) return;

            foreach (Event evnt in events)
            {
                if (!evnt.Hide && evnt.HasAccess())
                {
                    GameObject scrollButtonGO = Instantiate(_scrollButton, _scrollList.transform);
                    scrollButtonGO.name = complex.Code;
                    scrollButtonGO.GetComponent<ScrollButton>().SetButton(evnt.NameTranslationId, evnt.DescriptionTranslationId, evnt.ThumbnailTranslationId);
                    scrollButtonGO.transform.SetParent(_scrollList.transform, false);

                    scrollButtonGO.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => HandleButtonClick(evnt));
                }
            }
        }

        private void HandleButtonClick(Event evnt)
        {
            if (_festival != null)
            {
                EvdaVo.Database.DataController.Instance._selectedFestival = _festival;
            }

            if (_complex != null)
            {
                // For a complex, the festival comes from the event itself. Find yields null when
                // no loaded festival has that id, and that null is then stored as the selection.
                if (!string.IsNullOrEmpty(evnt.FestivalId))
                {
                    EvdaVo.Database.DataController.Instance._selectedFestival = EvdaVo.Database.DataController.Instance.festivals.Records.Find(f => f.Id == evnt.FestivalId);
                }
                EvdaVo.Database.DataController.Instance._selectedComplex = _complex;
            }

            // Written last, right before LoadScene replaces the current scene.
            EvdaVo.Database.DataController.Instance._selectedEvent = evnt;

            UnityEngine.SceneManagement.SceneManager.LoadScene("World");
        }
    }
}
