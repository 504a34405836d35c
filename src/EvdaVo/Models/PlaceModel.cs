/*
 * Maps a place document from Firestore with a name, description, active flag and sort order, tied
 * to a complex and an area by id; PlacesList holds the loaded records.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Place
    {
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name and Description are stored text here, not translation ids like the other models
        /// use.
        /// </summary>
        [FirestoreProperty("name")]
        public string Name { get; set; }

        [FirestoreProperty("description")]
        public string Description { get; set; }

        [FirestoreProperty("active")]
        public bool Active { get; set; }

        [FirestoreProperty("complex_id")]
        public string ComplexId { get; set; }

        [FirestoreProperty("area_id")]
        public string AreaId { get; set; }

        [FirestoreProperty("sort")]
        public int Sort { get; set; }
    }

    public class PlacesList
    {
        public List<Place> Records { get; set; }
    }
}
