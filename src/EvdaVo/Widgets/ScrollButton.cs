/*
 * Fills a list button's title and description. The three-id overload resolves the localized name,
 * description and thumbnail through LanguageManager, then loads the matching image URL into Img
 * through SDWebImage with disk and memory caching.
 */
using TMPro;
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using EvdaVo.Components;
using EvdaVo.Database;
using EvdaVo.Models;

namespace EvdaVo.Widgets
{
    public class ScrollButton : MonoBehaviour
    {
        [SerializeField]
        TMP_Text Title;

        [SerializeField]
        TMP_Text Description;

        [SerializeField]
        GameObject Img;

        public void SetButton(string title, string description)
        {
            Title.text = title;
            Description.text = description;
        }

        public void SetButton(string title_id, string description_id, string img_id) {
            var imgId = LanguageManager.Instance.GetThumbnail(img_id);
            var title = LanguageManager.Instance.GetName(title_id);
            var description = LanguageManager.Instance.GetDescription(description_id);
            Models.Image image = DataController.Instance.images.Records.Find(i => i.Id == imgId);

            // When no record in DataController's images matches the thumbnail id, only the text is
            // set and Img gets no loader.
            if (image == null)
            {
                SetButton(title, description);
                return;
            }

            SDWebImage loader = Img.AddComponent<SDWebImage>();
            loader.diskCache = true;
            loader.memoryCache = true;
            loader.SetImageWithURL(image.Url);
            loader.imageURL = image.Url;

            SetButton(title, description);
        }
    }
}
