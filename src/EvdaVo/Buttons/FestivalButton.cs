/*
 * Fills a list entry for one festival with localized texts and an optional thumbnail, then wires
 * three clicks that each record the festival as DataController._selectedFestival. If the entry has
 * its own Button, clicking it clears the selections first and loads the World scene. The first
 * button opens an events modal and the second an areas modal, each instantiated from the prefab
 * passed to Setup. The events button is always left visible.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using EvdaVo.Models;
using EvdaVo.Database;
using EvdaVo.Modals;

namespace EvdaVo.Buttons
{
	public class FestivalButton : MonoBehaviour
	{
        [SerializeField] private GameObject _image;
        [SerializeField] private GameObject _image1;
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_Text _descripcion;
        [SerializeField] private Button _btn1;
        [SerializeField] private TMP_Text _btn1Normal;
        [SerializeField] private TMP_Text _btn1HL;
        [SerializeField] private Button _btn2;
        [SerializeField] private TMP_Text _btn2Normal;
        [SerializeField] private TMP_Text _btn2HL;
        [SerializeField] private Transform _modalWindows;
        [SerializeField] private GameObject _eventsWindow;
        [SerializeField] private GameObject _areasWindow;

        public void Setup(Festival festival, Transform modalWindows, GameObject festivalEventWindow, GameObject festivalAreaWindow,
             string idThumbnail, string idTitle, string idDescription)
		{
            _eventsWindow = festivalEventWindow;
            _areasWindow = festivalAreaWindow;
            _title.text = LanguageManager.Instance.GetName(idTitle);
            _descripcion.text = LanguageManager.Instance.GetDescription(idDescription);

            _btn1Normal.text = LanguageManager.Instance.GetUIText("boton_eventos");
            _btn1HL.text = LanguageManager.Instance.GetUIText("boton_eventos");
            _btn2Normal.text = LanguageManager.Instance.GetUIText("boton_areas");
            _btn2HL.text = LanguageManager.Instance.GetUIText("boton_areas");

            _modalWindows = modalWindows;
            
            // An empty idThumbnail skips image loading; otherwise the id goes through
            // LanguageManager to an image id that must match an image record with a non-empty Url
            // before a loader is attached.
            if (!string.IsNullOrEmpty(idThumbnail))
            {
                string idImage = LanguageManager.Instance.GetThumbnail(idThumbnail);

                Models.Image image = DataController.Instance.images.Records.Find(i => i.Id == idImage);
                if (image != null && !string.IsNullOrEmpty(image.Url))
                {
                    SDWebImage loader = _image1.AddComponent<SDWebImage>();
                    loader.imageURL = image.Url;
                    loader.SetImageWithURL(image.Url);
                }
            }
            
            Button btn = gameObject.GetComponent<Button>();
            if (btn != null)
            {
                // Listeners are added, not replaced, so calling Setup twice on one object would
                // fire each handler twice per click.
                btn.onClick.AddListener(() => HandleVisitClick(festival));
            }

            _btn1.onClick.AddListener(() => HandleEventsClick(festival));
            _btn2.onClick.AddListener(() => HandleAreasClick(festival));
        }

        public void HandleAreasClick(Festival festival)
        {
            DataController.Instance._selectedFestival = festival;

            // Requires the prefab to have AreasModal and Animator components; the window goes
            // under _modalWindows and is named, for Code "F1", "F1 Modal Window".
            GameObject myWindow = Instantiate(_areasWindow, _modalWindows);
            myWindow.name = festival.Code + " Modal Window";
            myWindow.GetComponent<AreasModal>().SetupFestival(festival);
            myWindow.GetComponent<Animator>().Play("Panel In");
        }

        public void HandleEventsClick(Festival festival)
		{
            DataController.Instance._selectedFestival = festival;

			// Because the selection is set first, it is already in place when
			// EventsModal.SetupFestival runs.
			GameObject myWindow = Instantiate(_eventsWindow, _modalWindows);
            myWindow.name = festival.Code + " Modal Window";
            myWindow.GetComponent<EventsModal>().SetupFestival(festival);
            myWindow.GetComponent<Animator>().Play("Panel In");
        }

		public void HandleVisitClick(Festival festival)
		{
            // ResetSelections also nulls _selectedFestival, so the order matters: assigning first
            // would lose the festival again before LoadScene.
            DataController.Instance.ResetSelections();
            DataController.Instance._selectedFestival = festival;

            SceneManager.LoadScene("World");
		}
	}
}
