/*
 * Maps an image document from Firestore, with its code, sort order, full URL and thumbnail URL,
 * and ImagesList holds the loaded records.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Image
    {
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }
        
        [FirestoreProperty("sort")]
        public int Sort { get; set; }
        
        [FirestoreProperty("url")]
        public string Url { get; set; }
        
        /// <summary>
        /// Thumbnail reads the stored thumbnail_url field, a direct URL rather than a translation
        /// id as in other models.
        /// </summary>
        [FirestoreProperty("thumbnail_url")]
        public string Thumbnail { get; set; }
    }
    
    public class ImagesList
    {
        public List<Image> Records { get; set; }
    }
}
