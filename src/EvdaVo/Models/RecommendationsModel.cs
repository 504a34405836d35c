/*
 * Maps a recommendation document from Firestore that may point at a complex, area, festival or
 * event by id, with translation ids for its thumbnail, name and description and hide and admin
 * flags. RecommendationsList holds the loaded records.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Recommendation
    {
        /// <summary>
        /// Filled by the SDK from the document's own reference when read.
        /// </summary>
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }
        
        [FirestoreProperty("sort")]
        public int Sort { get; set; }

        /// <summary>
        /// Nothing here requires exactly one of the four target ids to be set.
        /// </summary>
        [FirestoreProperty("complex_id")]
        public string ComplexId { get; set; }

        [FirestoreProperty("area_id")]
        public string AreaId { get; set; }

        [FirestoreProperty("festival_id")]
        public string FestivalId { get; set; }

        [FirestoreProperty("event_id")]
        public string EventId { get; set; }
        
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
    }
    
    public class RecommendationsList
    {
        public List<Recommendation> Records { get; set; }
    }
}
