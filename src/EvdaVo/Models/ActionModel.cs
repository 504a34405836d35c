/*
 * Maps one Firestore action document to a plain object and wraps a set of them in a list holder.
 * The Firestore SDK fills each property from the snake_case field named in its attribute, and the
 * id fields link an action to mesh prefabs, a video, an image and an event by their string keys.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Action
    {
        /// <summary>
        /// Filled from the document's own reference on read, not from a stored field.
        /// </summary>
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("mesh_content_prefab_code")]
        public string MeshContentPrefabCode { get; set; }

        [FirestoreProperty("mesh_content_code")]
        public string MeshContentCode { get; set; }

        [FirestoreProperty("mesh_extras_prefab_code")]
        public string MeshExtrasPrefabCode { get; set; }

        [FirestoreProperty("mesh_extras_code")]
        public string MeshExtrasCode { get; set; }

        [FirestoreProperty("type_code")]
        public string TypeCode { get; set; }

        [FirestoreProperty("aim")]
        public bool Aim { get; set; }

        [FirestoreProperty("rotation")]
        public float Rotation { get; set; }

        [FirestoreProperty("text")]
        public string Text { get; set; }

        [FirestoreProperty("video_id")]
        public string VideoId { get; set; }

        [FirestoreProperty("image_id")]
        public string ImageId { get; set; }

        [FirestoreProperty("event_id")]
        public string EventId { get; set; }
    }

    public class ActionsList
    {
        public List<Action> Records { get; set; }
    }
}
