/*
 * Maps a festival document from Firestore, linking its events, areas and complexes by id, and
 * checks whether the current user may see it. HasAccess reads the user's role from VMCurrentUser
 * and the country code from IPRestriction, and treats a null or empty role list or country list as
 * no limit on that side.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Festival
    {
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }

        [FirestoreProperty("sort")]
        public int Sort { get; set; }

        [FirestoreProperty("events_ids")]
        public List<string> EventsIds { get; set; }

        [FirestoreProperty("areas_ids")]
        public List<string> AreasIds { get; set; }

        [FirestoreProperty("complexes_ids")]
        public List<string> ComplexesIds { get; set; }

        [FirestoreProperty("mainEvent_id")]
        public string MainEventId { get; set; }

        [FirestoreProperty("thumbnail_translation_id")]
        public string ThumbnailTranslationId { get; set; }

        [FirestoreProperty("name_translation_id")]
        public string NameTranslationId { get; set; }

        [FirestoreProperty("description_translation_id")]
        public string DescriptionTranslationId { get; set; }

        [FirestoreProperty("hide")]
        public bool Hide { get; set; }
        
        [FirestoreProperty("mainFestival")]
        public bool MainFestival { get; set; }
        
        [FirestoreProperty("admin")]
        public bool Admin { get; set; }

        [FirestoreProperty("avaliable_countries")]
        public List<string> AvailableCountries { get; set; }

        [FirestoreProperty("access_roles")]
        public List<string> AccessRoles { get; set; }

        /// <summary>
        /// Open to anyone, signed in or not, when both lists are empty. Otherwise it needs a user
        /// with a role and both checks passing. Example: AccessRoles ["admin"], no countries, user
        /// role "public" gives false, because the list must hold "public" itself or the user's
        /// exact role.
        /// </summary>
        public bool HasAccess()
        {
            var user = VMCurrentUser.Instance.vmUser;

            if ((AccessRoles == null || AccessRoles.Count == 0 ) && (AvailableCountries == null || AvailableCountries.Count == 0))
                return true;

            if (user == null)
                return false;

            if (string.IsNullOrEmpty(user.Role))
                return false;

            var hasAccessRole = AccessRoles == null || AccessRoles.Count == 0 || AccessRoles.Contains(user.Role) ||
                                AccessRoles.Contains("public");

            // The current code is read from IPRestriction at call time, so the result can change
            // without the festival changing.
            var hasAccessToCountry = AvailableCountries == null || AvailableCountries.Count == 0 || AvailableCountries.Contains(IPRestriction.Instance.CurrentCountryCode);

            return hasAccessRole && hasAccessToCountry;
        }
    }

    public class FestivalsList
    {
        public List<Festival> Records { get; set; }
    }
}
