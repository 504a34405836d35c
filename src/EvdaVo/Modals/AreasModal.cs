/*
 * Fills a scroll list with one button per visible area, taken either from a festival or from a
 * complex, and turns a button click into a scene change. SetupFestival or SetupComplex stores its
 * owner in a field, sets the title from the owner's name translation and appends area buttons.
 * HandleButtonClick later copies the stored owner and the clicked area into DataController's
 * selection fields, then loads the World scene. One of the setup methods must therefore run before
 * any click.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EvdaVo.Database;
using EvdaVo.Models;
using EvdaVo.Widgets;

namespace EvdaVo.Modals
{
    public class AreasModal : MonoBehaviour
    {
        [SerializeField] TMP_Text _title;
        [SerializeField] GameObject _scrollButton;
        [SerializeField] GameObject _scrollList;

        /// <summary>
        /// Each setup call sets one of these; a click forwards whichever is non-null, and both if
        /// both setups ran on this instance.
        /// </summary>
        Festival _festival;
        Complex _complex;

        public void SetupFestival(Festival festival)
        {
            _festival = festival;
            _title.text = LanguageManager.Instance.GetName(_festival.NameTranslationId);
            // Areas with a null FestivalsIds are skipped. Buttons from an earlier call stay,
            // because nothing here clears the list.
            List<Area> areas = DataController.Instance.areas.Records.FindAll(a => a.FestivalsIds != null && a.FestivalsIds.Contains(_festival.Id));

            foreach (Area area in areas)
            {
                if (!area.Hide)
                {
                    GameObject scrollButtonGO = Instantiate(_scrollButton, _scrollList.transform);
                    scrollButtonGO.name = area.Code;
                    scrollButtonGO.GetComponent<ScrollButton>().SetButton(area.NameTranslationId, area.DescriptionTranslationId, area.ThumbnailTranslationId);
                    scrollButtonGO.transform.SetParent(_scrollList.transform, false);

                    // The foreach variable is fresh on each pass, so each listener keeps its own
                    // area.
                    scrollButtonGO.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => HandleButtonClick(area));
                }

            }
        }

        public void SetupComplex(Complex complex)
        {
            _complex = complex;
            _title.text = LanguageManager.Instance.GetName(complex.NameTranslationId);
            // The null check drops areas with no complex, even when complex.Id is itself null.
            List<Area> areas = DataController.Instance.areas.Records.FindAll(a => a.ComplexId != null && a.ComplexId == complex.Id);

            foreach (Area area in areas)
            {
                if (!area.Hide)
                {
                    GameObject scrollButtonGO = Instantiate(_scrollButton, _scrollList.transform);
                    scrollButtonGO.name = area.Code;
                    scrollButtonGO.GetComponent<ScrollButton>().SetButton(area.NameTranslationId, area.DescriptionTranslationId, area.ThumbnailTranslationId);
                    scrollButtonGO.transform.SetParent(_scrollList.transform, false);

                    scrollButtonGO.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => HandleButtonClick(area));
                }

            }
        }

        private void HandleButtonClick(Area area)
        {
            if (_festival != null)
            {
                EvdaVo.Database.DataController.Instance._selectedFestival = _festival;
            }

            if (_complex != null)
            {
                EvdaVo.Database.DataController.Instance._selectedComplex = _complex;
            }

            // The selection is written before LoadScene, so it is already set when the World scene
            // loads.
            EvdaVo.Database.DataController.Instance._selectedArea = area;

            UnityEngine.SceneManagement.SceneManager.LoadScene("World");
        }

    }
}
