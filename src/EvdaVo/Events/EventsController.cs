/*
 * Spawns the trigger prefabs for an event's zones through Addressables and starts them. Setup
 * stores the event, area and parent transform, then SpawnZones looks up each zone id in
 * DataController's zone records. It instantiates one prefab per distinct TriggerPrefabCode and
 * gives that instance a ZonesController and an ActionsController. Zones that share a code are
 * added to the same instance. Once every zone is placed, Run asks each instance's ZonesController
 * to start its zones, and Destroy tears the instances down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvdaVo.Database;
using EvdaVo.Models;
using EvdaVo.Stages;
using UnityEngine.AddressableAssets;
using System.Threading.Tasks;
using Firebase.Analytics;
using Event = EvdaVo.Models.Event;

namespace EvdaVo.Events
{
    public class EventsController : MonoBehaviour
    {
        public Area _currentArea;
        public Event _currentEvent;
        public Transform _zonesGroup;

        private bool spawningZones = false;
        private List<Zone> _currentZones = new List<Zone>();

        public List<string> _spawnedZonesPrefabs = new List<string>();
        public List<GameObject> _spawnedZones = new List<GameObject>();

        public void Setup(Event evnt, Area area,  Transform zonesGroup)
        {
            _currentArea = area;
            _currentEvent = evnt;
            _zonesGroup = zonesGroup;

            // Without a parent transform nothing is spawned, though the event and area are still
            // stored.
            if (_zonesGroup == null)
            {
                return;
            }

            if (_currentEvent != null && _currentEvent.ZonesIds.Count > 0)
            {
                SpawnZones();
            }
        }

        /// <summary>
        /// Declared async void, so Setup returns at the first await and the caller can't wait for
        /// spawning; Run is reached only after every zone id has been handled in order.
        /// </summary>
        public async void SpawnZones()
        {
            spawningZones = true;
            _currentZones.Clear();

            foreach (var zone_id in _currentEvent.ZonesIds)
            {
                var zone = DataController.Instance.zones.Records.Find(z => z.Id == zone_id);
                _currentZones.Add(zone);
                // The code list and the name given to each instance let zones that share a prefab
                // reuse one instance: for zones A and B with code x and zone C with code y, two
                // instances are made, and x's ZonesController holds two zones.
                if (!_spawnedZonesPrefabs.Contains(zone.TriggerPrefabCode))
                {
                    var op = Addressables.LoadResourceLocationsAsync(zone.TriggerPrefabCode);
                    var locations = await op.Task;

                    if (locations.Count > 0)
                    {
                        var prefab = await Addressables.InstantiateAsync(locations.First(), this.gameObject.transform.position, this.gameObject.transform.rotation).Task;
                        prefab.transform.SetParent(_zonesGroup);
                        prefab.name = zone.TriggerPrefabCode;
                        _spawnedZones.Add(prefab);
                        _spawnedZonesPrefabs.Add(zone.TriggerPrefabCode);

                        var zonesController = prefab.AddComponent<ZonesController>();
                        var actionsController = prefab.AddComponent<ActionsController>();


                        zonesController.SetEvent(this, _currentEvent, actionsController);

                        zonesController.AddZone(prefab, zone);


                    }
                    // Releases the location lookup handle, also when no location matched and
                    // nothing was spawned.
                    Addressables.Release(op);

                }
                else
                {
                    var prefab = _spawnedZones.Find(s => s.name == zone.TriggerPrefabCode);
                    var zonesController = prefab.GetComponent<ZonesController>();
                    zonesController.AddZone(prefab, zone);
                }
            }

            Run();

            spawningZones = false;
        }

        public void Run()
        {
            foreach (var z in _spawnedZones)
            {
                var zonesController = z.GetComponent<ZonesController>();
                zonesController.Run();
            }
        }

        /// <summary>
        /// Destroy(p) binds to UnityEngine.Object.Destroy rather than to this method, because it
        /// passes an argument.
        /// </summary>
        public void Destroy()
        {
            foreach (var p in _spawnedZones)
            {
                Destroy(p);
                Addressables.ReleaseInstance(p);
            }
        }
    }
}
