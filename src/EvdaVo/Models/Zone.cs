/*
 * Firestore-mapped zone record. It links to a festival, an event, an area and a complex by id
 * string and names a trigger prefab and a trigger by code. It also carries id lists for actions,
 * sub-actions, trigger events, trigger festivals and tracks, plus translation ids for its
 * thumbnail, name and description. ZonesList wraps a list of them.
 */
using System.Collections.Generic;
using Firebase.Firestore;
using UnityEngine;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Zone
    {
        /// <summary>
        /// Set from the document's own reference on read, not from a stored field.
        /// </summary>
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }

        [FirestoreProperty("sort")]
        public int Sort { get; set; }

        [FirestoreProperty("festival_id")]
        public string FestivalId { get; set; }

        [FirestoreProperty("event_id")]
        public string EventId { get; set; }

        [FirestoreProperty("area_id")]
        public string AreaId { get; set; }

        [FirestoreProperty("complex_id")]
        public string ComplexId { get; set; }

        [FirestoreProperty("trigger_prefab_code")]
        public string TriggerPrefabCode { get; set; }

        [FirestoreProperty("trigger_code")]
        public string TriggerCode { get; set; }

        /// <summary>
        /// Firestore arrays map onto these List&lt;string&gt; properties; the ids are plain
        /// strings, not document references.
        /// </summary>
        [FirestoreProperty("actions_ids")]
        public List<string> ActionsIds { get; set; }

        /// <summary>
        /// The key subActions_ids mixes camelCase and snake_case, and stored documents must use it
        /// exactly.
        /// </summary>
        [FirestoreProperty("subActions_ids")]
        public List<string> SubActionsIds { get; set; }

        [FirestoreProperty("trigger_events_ids")]
        public List<string> TriggerEventsIds { get; set; }

        [FirestoreProperty("trigger_festivals_ids")]
        public List<string> TriggerFestivalsIds { get; set; }

        [FirestoreProperty("tracks_ids")]
        public List<string> TracksIds { get; set; }

        [FirestoreProperty("thumbnail_translation_id")]
        public string ThumbnailTranslationId { get; set; }

        [FirestoreProperty("name_translation_id")]
        public string NameTranslationId { get; set; }

        [FirestoreProperty("description_translation_id")]
        public string DescriptionTranslationId { get; set; }
    }

    public class ZonesList
    {
        public List<EvdaVo.Models.Zone> Records { get; set; }
    }

}
