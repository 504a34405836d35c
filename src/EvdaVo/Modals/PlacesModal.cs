/*
 * Shows the areas of one complex as scroll buttons and turns a click into a scene change.
 * SetComplex stores the complex and calls SetList, which clears the list, gathers the areas whose
 * ComplexId matches and whose Menu flag is set, and adds one button for each. The Hide flag is not
 * checked here.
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
    /// Lists a complex's areas that have Menu set. A click stores _selectedArea and loads the
    /// World scene.
    /// </summary>
    public class PlacesModal : MonoBehaviour
    {
        [SerializeField] Button closeButton;
        [SerializeField] GameObject scrollList;
        [SerializeField] GameObject scrollItem;
        [SerializeField] Complex complex;

        private void Awake()
        {
            // HandleClose only writes a log line.
            closeButton.onClick.AddListener(HandleClose);
        }

        private void HandleClose()
        {
            Debug.Log("Handling Close....");
        }

        public void SetComplex(Complex selectedComplex)
        {
            complex = selectedComplex;
            SetList();

        }

        private void SetList()
        {
            // The buttons of an earlier complex are removed first.
            foreach (Transform child in scrollList.transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            List<Area> areas = new List<Area>();
            foreach (Area area in DataController.Instance.areas.Records)
            {
                // complex must be set here; SetList is private, and its only caller, SetComplex,
                // assigns complex first.
                if (area.ComplexId == complex.Id && area.Menu)
                {
                    areas.Add(area);
                }
            }

            foreach (Area area in areas)
            {
                GameObject item = Instantiate(scrollItem);
                item.GetComponent<ScrollButton>().SetButton(area.NameTranslationId, area.DescriptionTranslationId, area.ThumbnailTranslationId);
                item.transform.SetParent(scrollList.transform, false);

                // The foreach variable is fresh on each pass, so each listener keeps its own area.
                item.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => HandleButtonClick(area));

            }

        }

        private void HandleButtonClick(Area area)
        {
            DataController.Instance._selectedArea = area;
            SceneManager.LoadScene("World");
        }
    }
}
