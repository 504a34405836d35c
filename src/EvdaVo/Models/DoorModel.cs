/*
 * Maps a door document from Firestore: the area and prefab it sits in, and the destination door
 * with that door's area id, area code and prefab code, all kept as strings. DoorsList holds the
 * loaded records.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Door
    {
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }

        [FirestoreProperty("area_id")]
        public string AreaId { get; set; }

        [FirestoreProperty("mainPrefab_code")]
        public string MainPrefab { get; set; }

        /// <summary>
        /// Fields named door_destiny describe the door this one leads to, not this door.
        /// </summary>
        [FirestoreProperty("door_destiny_id")]
        public string DoorDestinyId { get; set; }

        [FirestoreProperty("door_destiny_area_id")]
        public string DoorDestinyAreaId { get; set; }

        [FirestoreProperty("door_destiny_mainPrefab_code")]
        public string DestinyMainPrefab { get; set; }

        [FirestoreProperty("door_destiny_area_code")]
        public string DoorDestinyAreaCode { get; set; }
    }

    public class DoorsList
    {
        public List<Door> Records { get; set; }
    }
}
