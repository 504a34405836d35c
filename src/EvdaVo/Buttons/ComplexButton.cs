/*
 * Fills a list entry for one complex with localized title, description and button labels, loads an
 * optional thumbnail from the image records, and wires three clicks. If the entry has its own
 * Button, clicking it clears the selections, selects the complex on DataController and loads the
 * World scene. The second button selects the complex and opens an areas modal. The first button
 * opens an events modal and is hidden when no event record points at the complex. Setup reads
 * DataController's events and images lists, so it expects the database to have been loaded first.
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
	public class ComplexButton : MonoBehaviour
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

        public void Setup(Complex complex, Transform modalWindows, GameObject festivalEventWindow, GameObject festivalAreaWindow,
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
            
            // Hide events if no events
            if (DataController.Instance.events.Records.FindAll(e => e.ComplexId == complex.Id).Count < 1)
            {
                // Reached when no event's ComplexId equals complex.Id; the events button is
                // deactivated but still receives its click listener further down.
                _btn1.gameObject.SetActive(false);
            }
            
            // Load Thumbnail
            if (!string.IsNullOrEmpty(idThumbnail))
            {
                // The thumbnail id is first resolved through LanguageManager to an image id, which
                // is then looked up in the image records; an unknown id or an empty Url leaves
                // _image1 as it was.
                string idImage = LanguageManager.Instance.GetThumbnail(idThumbnail);

                Models.Image image = DataController.Instance.images.Records.Find(i => i.Id == idImage);
                
                if (image != null && !string.IsNullOrEmpty(image.Url))
                {
                    // A new SDWebImage component is added on every Setup call that reaches this
                    // point, so repeated calls stack loaders on _image1.
                    SDWebImage loader = _image1.AddComponent<SDWebImage>();
                    loader.imageURL = image.Url;
                    loader.SetImageWithURL(image.Url);
                }
            }
            
            // Clicks on the entry as a whole trigger a visit only when this object carries its own
            // Button component.
            Button btn = gameObject.GetComponent<Button>();
            if (btn != null)
            {
                // Listeners accumulate: a second Setup call on the same object would run each
                // handler twice per click.
                btn.onClick.AddListener(() => HandleVisitClick(complex));
            }

            _btn1.onClick.AddListener(() => HandleEventsClick(complex));
            _btn2.onClick.AddListener(() => HandleAreasClick(complex));
        }

        public void HandleAreasClick(Complex complex)
        {
            DataController.Instance._selectedComplex = complex;

            // The prefab must carry AreasModal and Animator components; the copy is parented under
            // the modal container and named after the complex code, e.g. Code "C1" gives "C1 Modal
            // Window".
            GameObject myWindow = Instantiate(_areasWindow, _modalWindows);
            myWindow.name = complex.Code + " Modal Window";
            myWindow.GetComponent<AreasModal>().SetupComplex(complex);
            myWindow.GetComponent<Animator>().Play("Panel In");
        }

        public void HandleEventsClick(Complex complex)
		{
			GameObject myWindow = Instantiate(_eventsWindow, _modalWindows);
            myWindow.name = complex.Code + " Modal Window";
            myWindow.GetComponent<EventsModal>().SetupComplex(complex);
            myWindow.GetComponent<Animator>().Play("Panel In");
		}

		public void HandleVisitClick(Complex complex)
		{
            // ResetSelections also nulls _selectedComplex, so it has to run before the assignment;
            // swapped, the chosen complex would be cleared again before the scene loads.
            DataController.Instance.ResetSelections();
            DataController.Instance._selectedComplex = complex;

            SceneManager.LoadScene("World");
		}
	}
}
