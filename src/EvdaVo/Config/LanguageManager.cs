using UnityEngine;
using EvdaVo.Database;
using EvdaVo.Models;

namespace EvdaVo
{
    /// <summary>
    /// Gives the texts and thumbnails of Translation records in the signed-in profile's language.
    /// </summary>
    public class LanguageManager : MonoBehaviour
    {
        #region Singleton
        static LanguageManager _instance;

        public static LanguageManager Instance
        {
            get { return _instance; }
        }

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }
        #endregion

        /// <summary>
        /// The profile's language, "es" when there is no profile or it has none.
        /// </summary>
        bool IsEnglish()
        {
            var user = VMCurrentUser.Instance != null ? VMCurrentUser.Instance.vmUser : null;
            return user != null && user.Language == "en";
        }

        Translation Find(string id)
        {
            return DataController.Instance.translations.Records?.Find(t => t.Id == id);
        }

        /// <summary>
        /// An id with no record, or no records yet, gives "".
        /// </summary>
        public string GetName(string id)
        {
            var t = Find(id);
            if (t == null) return "";
            return IsEnglish() ? t.NameEnglish : t.NameSpanish;
        }

        public string GetDescription(string id)
        {
            var t = Find(id);
            if (t == null) return "";
            return IsEnglish() ? t.DescriptionEnglish : t.DescriptionSpanish;
        }

        /// <summary>
        /// The id of the image record to show as thumbnail.
        /// </summary>
        public string GetThumbnail(string id)
        {
            var t = Find(id);
            if (t == null) return "";
            return IsEnglish() ? t.ThumbnailIdEnglish : t.ThumbnailIdSpanish;
        }

        /// <summary>
        /// The name of the Translation whose Code is code; the code itself when there is none, or
        /// when the translations are not downloaded yet.
        /// </summary>
        public string GetUIText(string code)
        {
            var t = DataController.Instance.translations.Records?.Find(r => r.Code == code);
            if (t == null) return code;
            return IsEnglish() ? t.NameEnglish : t.NameSpanish;
        }
    }
}
