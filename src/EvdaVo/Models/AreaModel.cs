/*
 * Maps an area document from Firestore and adds a runtime counter that decides whether the area
 * should be spawned. AddDependency and RemoveDependency raise or lower the counter on this area
 * and, one level deep, on each area listed in Dependencies, found by Id in the shared
 * DataController list; ShouldBeSpawned reads it. Calls must be paired so the count returns to
 * zero.
 */
using System.Collections.Generic;
using Firebase.Firestore;
using EvdaVo.Database;

namespace EvdaVo.Models
{
    [FirestoreData]
    public class Area
    {
        /// <summary>
        /// Runtime-only count with no Firestore mapping; above zero means at least one add is still
        /// outstanding.
        /// </summary>
        public int dependedBy =0;

        public bool isPlaced = false;

        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("code")]
        public string Code { get; set; }
        
        [FirestoreProperty("sort")]
        public int Sort { get; set; }
        
        [FirestoreProperty("mainFestival_id")]
        public string MainFestivalId { get; set; }
        
        [FirestoreProperty("thumbnail_translation_id")]
        public string ThumbnailTranslationId { get; set; }
        
        [FirestoreProperty("name_translation_id")]
        public string NameTranslationId { get; set; }
        
        [FirestoreProperty("description_translation_id")]
        public string DescriptionTranslationId { get; set; }
        
        [FirestoreProperty("complex_id")]
        public string ComplexId { get; set; }
        
        [FirestoreProperty("mainPrefab_code")]
        public string MainPrefab { get; set; }
        
        [FirestoreProperty("doors_ids")]
        public List<string> DoorsIds { get; set; }
        
        [FirestoreProperty("events_ids")]
        public List<string> EventsIds { get; set; }
        
        [FirestoreProperty("festivals_ids")]
        public List<string> FestivalsIds { get; set; }

        [FirestoreProperty("dependencies")] 
        public List<string> Dependencies { get; set; }

        [FirestoreProperty("menu")]
        public bool Menu { get; set; }
        
        [FirestoreProperty("hide")]
        public bool Hide { get; set; }
        
        [FirestoreProperty("admin")]
        public bool Admin { get; set; }

        /// <summary>
        /// Example: area A with Dependencies [B, C] gets A.AddDependency(); A, B and C each go to
        /// 1. B's own dependencies are not touched, because the nested calls pass false. Ids with
        /// no matching area are skipped by the null-conditional call.
        /// </summary>
        public void AddDependency(bool toDependencies = true)
        {
            //Adding to other areas affected by this spawning
            dependedBy++;
            if (Dependencies != null && Dependencies.Count > 0 && toDependencies)
            {
                foreach (var id in Dependencies)
                {
                    DataController.Instance.areas.Records.Find(a => a.Id == id)?.AddDependency(false);
                }
            }
        }
        
        /// <summary>
        /// Mirrors AddDependency step for step, so it must be called with the same flag to undo it.
        /// </summary>
        public void RemoveDependency(bool toDependencies = true)
        {
            dependedBy--;
            if(Dependencies != null && Dependencies.Count > 0 && toDependencies)
            {
                foreach (var id in Dependencies)
                {
                    DataController.Instance.areas.Records.Find(a => a.Id == id)?.RemoveDependency(false);
                }
            }
        }

        public bool ShouldBeSpawned()
        {
            return dependedBy > 0;
        }
    }
    
    public class AreasList
    {
        public List<Area> Records { get; set; }
    }
}
