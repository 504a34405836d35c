/*
 * Fills a recommendation tile and, on click, chooses what DataController should select before
 * loading the World scene. Setup resolves the title, description and thumbnail ids through
 * LanguageManager. It finds the matching Image record and attaches an SDWebImage component that
 * loads the image URL. HandleButtonClick resets earlier selections and sets one target from the
 * recommendation's ids.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using EvdaVo.Models;
using EvdaVo.Database;

namespace EvdaVo.Buttons
{
    
    public class RecommendationButton : MonoBehaviour
    {
        [SerializeField]private GameObject _image;
        [SerializeField]private GameObject _image1;
        [SerializeField]private TMP_Text _title;
        [SerializeField]private TMP_Text _descripcion;
        [SerializeField]private Button _btn;

        public void Setup(Recommendation recommendation, string idThumbnail, string idTitle, string idDescription)
        {
            _title.text = LanguageManager.Instance.GetName(idTitle);
            _descripcion.text = LanguageManager.Instance.GetDescription(idDescription);

            // A listener is added on each call, so calling Setup twice on the same button runs
            // HandleButtonClick twice per click.
            _btn.onClick.AddListener(() =>
            {
                HandleButtonClick(recommendation);
            }          
            );

            // Without a thumbnail id the method returns here, so no image is loaded; the tile
            // still responds to clicks.
            if(string.IsNullOrEmpty(idThumbnail)) return;
            
            string idImage = LanguageManager.Instance.GetThumbnail(idThumbnail);
               
            // The localized thumbnail id is matched against Image record ids. With no match or an
            // empty Url the tile keeps its current image.
            EvdaVo.Models.Image image = DataController.Instance.images.Records.Find(i => i.Id == idImage);
            if(image != null && !string.IsNullOrEmpty(image.Url)){
                // A new SDWebImage component is added on each call that finds an image.
                SDWebImage sdWebImage = _image1.AddComponent<SDWebImage>();
                sdWebImage.imageURL = image.Url;
                sdWebImage.SetImageWithURL(image.Url);   
            }
        }

        public void HandleButtonClick(Recommendation recommendation)
        {
            // Clears earlier selections first so nothing from a previous choice carries into the
            // World scene.
            DataController.Instance.ResetSelections();
            // The ids are checked in order, festival, event, complex, then area, and only the
            // first non-empty one is used. Example: with both FestivalId and AreaId set, only the
            // festival is selected.
            if(!string.IsNullOrEmpty(recommendation.FestivalId))
            {
                DataController.Instance._selectedFestival = DataController.Instance.festivals.Records.Find(f => f.Id == recommendation.FestivalId);
            }
            else if(!string.IsNullOrEmpty(recommendation.EventId))
            {
                EvdaVo.Models.Event evnt = DataController.Instance.events.Records.Find(e => e.Id == recommendation.EventId);
                DataController.Instance._selectedEvent = evnt;
                // evnt is null when no event matches EventId; the scene then loads with nothing
                // selected.
                if(evnt?.FestivalId != null)
                {
                    Debug.Log("The main Festival has been set");
                    DataController.Instance._selectedFestival = DataController.Instance.festivals.Records.Find(f => f.Id == evnt.FestivalId);
                }
            }
            else if(!string.IsNullOrEmpty(recommendation.ComplexId))
            {  
                DataController.Instance._selectedComplex = DataController.Instance.complexes.Records.Find(c => c.Id == recommendation.ComplexId);
                
            }
            else if(!string.IsNullOrEmpty(recommendation.AreaId))
            {
                DataController.Instance._selectedArea = DataController.Instance.areas.Records.Find(a => a.Id == recommendation.AreaId);
            }

            // The scene loads even when every id is empty, with nothing selected.
            SceneManager.LoadScene("World");
        }
    }

}
