/*
 * Maps a track document from Firestore, which lists action ids in four groups, actions,
 * sub-actions, zone actions and zone sub-actions, with translation ids for its thumbnail, name and
 * description and an admin flag. TracksList holds the loaded records.
 */
using System.Collections.Generic;
using Firebase.Firestore;
using UnityEngine;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Track
    {
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }
        
        [FirestoreProperty("code")]
        public string Code { get; set; }

        [FirestoreProperty("sort")]
        public int Sort { get; set; }

        /// <summary>
        /// Zone lists and plain lists are stored as separate fields; nothing here ties one to the
        /// other.
        /// </summary>
        [FirestoreProperty("zone_actions_ids")]
        public List<string> ZoneActionsIds { get; set; }
        
        [FirestoreProperty("zone_subActions_ids")]
        public List<string> ZoneSubActionsIds { get; set; }
        
        [FirestoreProperty("actions_ids")]
        public List<string> ActionsIds { get; set; }
        
        [FirestoreProperty("subActions_ids")]
        public List<string> SubActionsIds { get; set; }
        
        [FirestoreProperty("thumbnail_translation_id")]
        public string ThumbnailTranslationId { get; set; }
        
        [FirestoreProperty("name_translation_id")]
        public string NameTranslationId { get; set; }
        
        [FirestoreProperty("description_translation_id")]
        public string DescriptionTranslationId { get; set; }
        
        [FirestoreProperty("admin")]
        public bool Admin { get; set; }
    }
    public class TracksList
    {
        public List<Track> Records { get; set; }
    }
}
