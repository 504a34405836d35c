/*
 * Holds the zones that share one spawned trigger prefab, each as its own ZoneController component
 * on that prefab. SetEvent must come before AddZone, because AddZone hands the stored
 * ActionsController to each new zone. Run starts every zone's placeholders in the order the zones
 * were added.
 */
using System.Collections.Generic;
using UnityEngine;
using EvdaVo.Database;
using EvdaVo.Models;
using EvdaVo.Stages;
using Newtonsoft.Json;
using Firebase.Analytics;
using Event = EvdaVo.Models.Event;

namespace EvdaVo.Events
{
    public class ZonesController : MonoBehaviour
    {
        private List<Zone> _zones = new List<Zone>();

        private EventsController _eventsController;
        private ActionsController _actionsController;
        private Event _currentEvent;

        private List<ZoneController> _zonesControllers = new List<ZoneController>();

        public void SetEvent(EventsController eventsController, Event evnt, ActionsController actionsController)
        {
            _actionsController = actionsController;
            _eventsController = eventsController;
            _currentEvent = evnt;
        }

        public void AddZone(GameObject zoneGO, Zone zone)
        {
            _zones.Add(zone);

            // Each call adds another ZoneController to the same object, so zones sharing a prefab
            // also share its StagesController and ActionsController.
            var zoneController = zoneGO.AddComponent<ZoneController>();

            zoneController.SetZone(zone, _actionsController);

            _zonesControllers.Add(zoneController);

        }

        public void Run()
        {
            foreach (var z in _zonesControllers)
            {
                z.PlayPlaceholders();
            }
        }
    }
}
