/*
 * Fills a scroll list with one button for each complex not marked Hide, adding one button per
 * frame. Clicking a button opens a new places modal for that complex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvdaVo.Database;
using EvdaVo.Models;
using EvdaVo.Modals;
using EvdaVo.Widgets;

namespace EvdaVo.Lists
{
    public class ComplexesList : MonoBehaviour
    {
        [SerializeField] private GameObject scrollList;
        [SerializeField] private GameObject scrollItem;

        [SerializeField] private GameObject modalWindow;
        [SerializeField] private GameObject modalWindowsGroup;

        // Start is called before the first frame update
        void Start()
        {
            StartCoroutine(SetList());
        }

        /// <summary>
        /// Yields only after each visible item, so hidden complexes cost no frame. The translated
        /// name becomes both the GameObject's name and the value passed to the click handler.
        /// </summary>
        private IEnumerator SetList()
        {
            foreach(Complex complex in DataController.Instance.complexes.Records)
            {
                if(!complex.Hide)
                {
                    GameObject item = Instantiate(scrollItem);
                    var name = LanguageManager.Instance.GetName(complex.NameTranslationId);
                    item.GetComponent<ScrollButton>().SetButton(complex.NameTranslationId, complex.DescriptionTranslationId, complex.ThumbnailTranslationId);

                    item.transform.SetParent(scrollList.transform, false);
                    item.name = name;

                    // ACTION
                    item.GetComponent<Button>().onClick.AddListener(delegate { HandleButtonClick(complex, name); });

                    yield return null;
                }
            }
        }

        /// <summary>
        /// Each click creates a new modal; earlier ones are not reused. Parenting with
        /// worldPositionStays false lets it take its place in the group's layout before "Panel In"
        /// plays.
        /// </summary>
        private void HandleButtonClick(Complex complex, string name) {
            
            GameObject placesPrefab = Instantiate(modalWindow);
            placesPrefab.GetComponent<PlacesModal>().SetComplex(complex);
            
            Animator placesAnimator = placesPrefab.GetComponent<Animator>();
            placesPrefab.transform.SetParent(modalWindowsGroup.transform, false);
            placesAnimator.Play("Panel In");     
        }
    }
}
