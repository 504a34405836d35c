/*
 * Maps a feature document from Firestore: an active flag and sort order plus optional links to an
 * area, event, festival or complex by id. FeaturedList holds the loaded records.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Feature
    {
        /// <summary>
        /// Taken from the document reference on read rather than a stored field.
        /// </summary>
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("active")]
        public bool Active { get; set; }

        [FirestoreProperty("sort")]
        public int Sort { get; set; }

        [FirestoreProperty("area_id")]
        public string AreaId { get; set; }

        [FirestoreProperty("event_id")]
        public string EventId { get; set; }

        [FirestoreProperty("festival_id")]
        public string FestivalId { get; set; }

        [FirestoreProperty("complex_id")]
        public string ComplexId { get; set; }
    }

    public class FeaturedList
    {
        public List<Feature> Records { get; set; }
    }
}
