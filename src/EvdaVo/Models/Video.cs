/*
 * Firestore-mapped video record with a sort key, a URL, a Vimeo id, a thumbnail URL and a stream
 * flag; VideosList wraps a list of them.
 */
using System.Collections.Generic;
using Firebase.Firestore;
using UnityEngine;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Video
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

        [FirestoreProperty("vimeo_id")]
        public string VimeoId { get; set; }

        [FirestoreProperty("thumbnail")]
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Stored under the camelCase key isStream, unlike the snake_case keys of the other fields.
        /// </summary>
        [FirestoreProperty("isStream")]
        public bool isStream { get; set; }
    }

        public class VideosList
    {
        public List<EvdaVo.Models.Video> Records { get; set; }
    }

}
