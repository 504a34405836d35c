/*
 * Maps an event document from Firestore and decides whether the current user may see it. HasAccess
 * combines the stored role list and country list with the user's role from VMCurrentUser and the
 * country code from IPRestriction; each list that is null or empty lets everyone through on that
 * check.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Event
    {
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }

        [FirestoreProperty("sort")]
        public int Sort { get; set; }

        [FirestoreProperty("zones_ids")]
        public List<string> ZonesIds { get; set; }

        [FirestoreProperty("zones_trigger_prefab_code")]
        public string ZonesTriggerPrefabCode { get; set; }

        [FirestoreProperty("area_id")]
        public string AreaId { get; set; }

        [FirestoreProperty("festival_id")]
        public string FestivalId { get; set; }

        [FirestoreProperty("complex_id")]
        public string ComplexId { get; set; }

        [FirestoreProperty("mainZone_id")]
        public string MainZoneId { get; set; }

        [FirestoreProperty("thumbnail_translation_id")]
        public string ThumbnailTranslationId { get; set; }

        [FirestoreProperty("name_translation_id")]
        public string NameTranslationId { get; set; }

        [FirestoreProperty("description_translation_id")]
        public string DescriptionTranslationId { get; set; }
        
        [FirestoreProperty("hide")]
        public bool Hide { get; set; }
        
        [FirestoreProperty("admin")]
        public bool Admin { get; set; }

        /// <summary>
        /// Compared with IPRestriction's current country code, so entries must use the same code
        /// format.
        /// </summary>
        [FirestoreProperty("avaliable_countries")]
        public List<string> AvailableCountries { get; set; }

        [FirestoreProperty("access_roles")]
        public List<string> AccessRoles { get; set; }

        /// <summary>
        /// An event with no role and no country limits is open even with no user signed in.
        /// Otherwise a user with a non-empty role is needed, and both checks must pass. Example:
        /// AccessRoles ["public"], AvailableCountries ["ES"], role "guest" and country "FR" gives
        /// role true, country false, so false.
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

            // "public" in the list admits any role, but only after the null-user and empty-role
            // checks above.
            var hasAccessRole = AccessRoles == null || AccessRoles.Count == 0 || AccessRoles.Contains(user.Role) ||
                                AccessRoles.Contains("public");

            var hasAccessToCountry = AvailableCountries == null || AvailableCountries.Count == 0 || AvailableCountries.Contains(IPRestriction.Instance.CurrentCountryCode);

            return hasAccessRole && hasAccessToCountry;
        }
    }

    public class EventsList
    {
        public List<Event> Records { get; set; }
    }
}
