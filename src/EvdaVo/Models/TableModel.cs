/*
 * Maps a table document from Firestore to an id and a name, and TableList wraps the loaded
 * records.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Table
    {
        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("name")]
        public string Name { get; set; }
    }
    public class TableList
    {
        public List<Table> Records { get; set; }
    }
}
