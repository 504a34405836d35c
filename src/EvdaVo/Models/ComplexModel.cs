/*
 * Maps a complex document from Firestore, a record that points to its areas, festivals and events
 * and to its main area and main festival by string id, plus translation ids for its thumbnail,
 * name and description. The Firestore SDK fills each property from the field named in its
 * attribute, and ComplexesList holds the loaded records.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Complex
    {
        /// <summary>
        /// Set from the document's reference when read; it is not one of the stored fields.
        /// </summary>
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }

        [FirestoreProperty("mainFestival_id")]
        public string MainFestivalId { get; set; }

        [FirestoreProperty("sort")]
        public int Sort { get; set; }

        [FirestoreProperty("thumbnail_translation_id")]
        public string ThumbnailTranslationId { get; set; }

        [FirestoreProperty("name_translation_id")]
        public string NameTranslationId { get; set; }

        [FirestoreProperty("description_translation_id")]
        public string DescriptionTranslationId { get; set; }

        [FirestoreProperty("areas_ids")]
        public List<string> AreasIds { get; set; }

        [FirestoreProperty("mainArea_id")]
        public string MainAreaId { get; set; }

        [FirestoreProperty("festivals_ids")]
        public List<string> FestivalsIds { get; set; }

        [FirestoreProperty("events_ids")]
        public List<string> EventsIds { get; set; }
        
        [FirestoreProperty("hide")]
        public bool Hide { get; set; }
        
        [FirestoreProperty("admin")]
        public bool Admin { get; set; }
    }

    public class ComplexesList
    {
        public List<Complex> Records { get; set; }
    }
}
