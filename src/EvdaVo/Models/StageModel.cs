/*
 * Maps a stage document from Firestore, holding its id, name and a prefab string, with StagesList
 * wrapping the loaded records.
 */
using System.Collections.Generic;
using Firebase.Firestore;

namespace EvdaVo.Models
{
	[FirestoreData]
	public class Stage
	{
		[FirestoreDocumentId]
		public DocumentReference Reference { get; set; }

		[FirestoreProperty("id")]
		public string Id { get; set; }

		[FirestoreProperty("name")]
		public string Name { get; set; }

		[FirestoreProperty("prefab")]
		public string Prefab { get; set; }
	}

	public class StagesList
	{
		public List<Stage> Records { get; set; }
	}
}
