/*
 * Holds references to the current area, festival, event and complex, the player prefab and spawned
 * player, and the spawned area lists, and exposes them through a static instance. Awake sets the
 * instance only when none exists, so the first AreasController loaded stays the one returned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EvdaVo.Database;
using EvdaVo.Events;
using EvdaVo.Models;
using Event = EvdaVo.Models.Event;

namespace EvdaVo.Areas
{
    public class AreasController : MonoBehaviour
    {
        [Header("Area")]
        public Area fromArea;
        public GameObject fromAreaGO;
        public GameObject currentAreaGO;
        public GameObject areasGroup;
        
        [Header("Current Information")]
        public Area currentArea;
        public Festival currentFestival;
        public Event currentEvent;
        public Complex currentComplex;
        [Header("Player")]
        public GameObject playerPrefab;
        public GameObject spawnedPlayer;
        bool spawningPlayer;

        public List<string> spawnedAreas = new List<string>();
        private List<Area> _spawnedAreas = new List<Area>();

        private static AreasController _instance;
        public static AreasController Instance { get { return _instance; } }
        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }
    }
}
