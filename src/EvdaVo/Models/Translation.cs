/*
 * Maps a Firestore translation document onto a class that the Firestore SDK can read and write.
 * Each document holds a name, a description and a thumbnail id in English and in Spanish.
 * TranslationsList only wraps a list of them.
 */
using System.Collections.Generic;
using Firebase.Firestore;
using UnityEngine;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Translation
    {
        /// <summary>
        /// Filled by the SDK with the reference of the document the object came from, not from a
        /// stored field.
        /// </summary>
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }

        [FirestoreProperty("thumbnail_id_english")]
        public string ThumbnailIdEnglish { get; set; }

        [FirestoreProperty("thumbnail_id_spanish")]
        public string ThumbnailIdSpanish { get; set; }

        [FirestoreProperty("name_spanish")]
        public string NameSpanish { get; set; }

        [FirestoreProperty("description_spanish")]
        public string DescriptionSpanish { get; set; }

        [FirestoreProperty("name_english")]
        public string NameEnglish { get; set; }

        [FirestoreProperty("description_english")]
        public string DescriptionEnglish { get; set; }
    }

    public class TranslationsList
    {
        public List<EvdaVo.Models.Translation> Records { get; set; }
    }

}
