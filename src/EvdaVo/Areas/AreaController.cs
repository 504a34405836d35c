/*
 * Builds the list of accessible events for one area from the world generator's current selection,
 * picks which event is current, and keeps an EventsController showing it. Setup must run first: it
 * fills the list, subscribes to the player's prev/next signals only when there is more than one
 * event, and builds the first controller. PrevEvent and NextEvent cycle through the list and
 * rebuild the controller. The trigger handlers do nothing until Setup has set an area; they mark
 * this area and its linked areas as used or released, log an analytics event on entry, and ask the
 * world generator to spawn or check dependencies.
 */
using Firebase.Analytics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvdaVo.Database;
using EvdaVo.Events;
using EvdaVo.Models;
using EvdaVo.Components;
using Event = EvdaVo.Models.Event;

namespace EvdaVo.Areas
{
    public class AreaController : MonoBehaviour
    {
        [SerializeField]
        public Area _area;
        public GameObject doorsGroup;
        public Transform spawnPoint;
        public Transform stagesGroup;
        
        public List<Track> tracks = new List<Track>();
        public Track sortedTracks;
        public TracksController tracksController;
        public bool isPlayerInside = false;
        
        public Event _prevEvent;
        public Event _currentEvent;
        /// <summary>
        /// Only events that passed the access check; the prev/next handlers index into this list.
        /// </summary>
        public List<Event> _areaEvents = new List<Event>();

        /// <summary>
        /// Position of _currentEvent in _areaEvents; it stays 0 unless a selected or main event is
        /// found in the list, which matches the First() default.
        /// </summary>
        private int _currentEventIndex = 0;
        /// <summary>
        /// Replaced with a fresh component every time the current event changes.
        /// </summary>
        public EventsController _eventsController;

        public Festival _mainFestival;

        /// <summary>
        /// Resolves _areaEvents, then _currentEvent and its index, from the world generator's
        /// selection. For example, if the selected festival has events A, B and C here and B is
        /// selected, the index becomes 1 and B is current.
        /// </summary>
        private void SetupArea()
        {
            _mainFestival = WorldGenerator.Instance._mainFestival;

            // Every later list is drawn from this one, so an event without access never reaches
            // _areaEvents.
            List<Event> accessibleEvents = DataController.Instance.events.Records.FindAll(e => e.HasAccess());

            // With an area or complex selected, only the list is filled here; the current event is
            // left for the steps further down.
            if (WorldGenerator.Instance._selectedArea != null || WorldGenerator.Instance._selectedComplex != null)
            {
                if (WorldGenerator.Instance._selectedFestival != null)
                {
                    _areaEvents = accessibleEvents.FindAll(e => e.AreaId == _area.Id
                    && e.FestivalId == WorldGenerator.Instance._selectedFestival.Id);
                }
                else if (_mainFestival != null)
                {
                    _areaEvents = accessibleEvents.FindAll(e => e.AreaId == _area.Id && e.FestivalId == _mainFestival.Id);
                }
            }
            else if (WorldGenerator.Instance._selectedFestival != null)
            {
                _areaEvents = accessibleEvents.FindAll(e => e.AreaId == _area.Id
                && e.FestivalId == WorldGenerator.Instance._selectedFestival.Id);

                if (WorldGenerator.Instance._selectedEvent != null)
                {
                    // The index is set together with the event so that cycling starts from the
                    // selected event; if the event is not in the list, the current event stays
                    // unset until the First() default.
                    if (_areaEvents.Contains(WorldGenerator.Instance._selectedEvent))
                    {
                        _currentEventIndex = _areaEvents.IndexOf(WorldGenerator.Instance._selectedEvent);
                        _currentEvent = WorldGenerator.Instance._selectedEvent;
                    }
                }
                else if (WorldGenerator.Instance._selectedFestival.MainEventId != null)
                {
                    // Find gives null when no accessible event has the main event id, and then
                    // Contains is false, so nothing is chosen here.
                    Event mainEvent = accessibleEvents.Find(e => e.Id == WorldGenerator.Instance._selectedFestival.MainEventId);
                    if (_areaEvents.Contains(mainEvent))
                    {
                        _currentEventIndex = _areaEvents.IndexOf(mainEvent);
                        _currentEvent = mainEvent;
                    }
                }
            }

            // A selected event without a selected festival becomes current if it is in this area's
            // list, or if the list is empty and the event belongs to this area.
            if (WorldGenerator.Instance._selectedEvent != null
                && WorldGenerator.Instance._selectedFestival == null)
            {
                if (_areaEvents.Contains(WorldGenerator.Instance._selectedEvent))
                {
                    _currentEventIndex = _areaEvents.IndexOf(WorldGenerator.Instance._selectedEvent);
                    _currentEvent = WorldGenerator.Instance._selectedEvent;
                }
                else if (_areaEvents.Count < 1 && _area.Id == WorldGenerator.Instance._selectedEvent.AreaId)
                {
                    _currentEvent = WorldGenerator.Instance._selectedEvent;
                }
            }

            // Empty-list fallbacks: first the selected festival, then the main festival when there
            // is one.
            if (_areaEvents.Count < 1)
            {
                if (WorldGenerator.Instance._selectedFestival != null)
                {
                    _areaEvents = accessibleEvents.FindAll(e => e.FestivalId == WorldGenerator.Instance._selectedFestival.Id && e.AreaId == _area.Id);
                }
            }

            // This also runs when a selected festival gave no events here; for example, a main
            // festival with two events in this area makes the list those two, with the index still
            // 0.
            if (_areaEvents.Count < 1 && _mainFestival != null)
            {
                _areaEvents = accessibleEvents.FindAll(e => e.FestivalId == _mainFestival.Id && e.AreaId == _area.Id);
            }

            if (_currentEvent == null && _areaEvents.Count > 0)
                _currentEvent = _areaEvents.First();
            // The event taken directly from the world generator when the list was empty did not
            // come from accessibleEvents, so this is the check that drops it when access is
            // missing.
            if (_currentEvent != null && !_currentEvent.HasAccess())
                _currentEvent = null;
        }

        /// <summary>
        /// Handlers are added only for two or more events, since cycling through one event would
        /// just rebuild the same controller.
        /// </summary>
        public void Setup(Area area)
        {
            _area = area;
            SetupArea();

            if (_areaEvents.Count > 1)
            {
                PlayerController.OnPrevEvent += PrevEvent;
                PlayerController.OnNextEvent += NextEvent;
            }

            if (_currentEvent != null) SetupCurrentEvent();
        }

        /// <summary>
        /// The signals are static, so without this they would keep calling a destroyed controller;
        /// removing a handler that was never added has no effect in C#.
        /// </summary>
        private void OnDestroy()
        {
            PlayerController.OnPrevEvent -= PrevEvent;
            PlayerController.OnNextEvent -= NextEvent;
        }

        /// <summary>
        /// Steps back with wrap-around: with three events at index 0, the index becomes 2.
        /// _prevEvent keeps the event being left.
        /// </summary>
        void PrevEvent()
        {
            _prevEvent = _currentEvent;
            if (_currentEventIndex > 0)
            {
                _currentEventIndex--;
            }
            else
            {
                _currentEventIndex = _areaEvents.Count - 1;
            }
            _currentEvent = _areaEvents[_currentEventIndex];
            SetupCurrentEvent();
        }

        /// <summary>
        /// Steps forward with wrap-around: with three events at index 2, the index becomes 0.
        /// </summary>
        void NextEvent()
        {
            _prevEvent = _currentEvent;
            if (_currentEventIndex < _areaEvents.Count - 1)
            {
                _currentEventIndex++;
            }
            else
            {
                _currentEventIndex = 0;
            }
            _currentEvent = _areaEvents[_currentEventIndex];
            SetupCurrentEvent();
        }

        /// <summary>
        /// The old controller's own Destroy method runs before its component is removed, and a new
        /// component is added at once, so each event starts from a new EventsController.
        /// </summary>
        void SetupCurrentEvent()
        {
            if (_eventsController == null)
            {
                _eventsController = gameObject.AddComponent<EventsController>();
            } 
            else
            {
                _eventsController.Destroy();
                Destroy(_eventsController);
                _eventsController = gameObject.AddComponent<EventsController>();
            }
            _eventsController.Setup(_currentEvent, _area, stagesGroup);
        }

        /// <summary>
        /// Runs for any collider entering the trigger.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (_area == null) return;

            WorldGenerator.Instance._currentArea = gameObject;
            _area.AddDependency(true);

            Parameter[] parameters = new Parameter[] {
                new Parameter("area_name", _area.Code),
                new Parameter("area_id", _area.Id),
            };
            FirebaseAnalytics.LogEvent("area_enter", parameters);
            VMCurrentUser.Instance.VisitArea(_area.Id);

            // The linked areas are marked before SpawnDependencies runs below.
            if (_area.Dependencies != null && _area.Dependencies.Count > 0)
            {
                foreach (string id in _area.Dependencies)
                {
                    // A dependency id with no area record is skipped.
                    DataController.Instance.areas.Records.Find(a => a.Id == id)?.AddDependency(true);
                }
            }

            if (_area.Dependencies != null && _area.Dependencies.Count > 0)
            {
                WorldGenerator.Instance.SpawnDependencies(_area);
            }
        }

        /// <summary>
        /// Mirrors OnTriggerEnter: releases this area and its linked areas, then runs the world
        /// generator's dependency check as a coroutine. Ignored until Setup has set an area.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            // Release mirrors entry: this area first, then each linked area found in the records.
            if (_area == null) return;

            _area.RemoveDependency(true);

            if (_area.Dependencies != null && _area.Dependencies.Count > 0)
            {
                foreach (string id in _area.Dependencies)
                {
                    DataController.Instance.areas.Records.Find(a => a.Id == id)?.RemoveDependency(true);
                }
            }

            StartCoroutine(WorldGenerator.Instance.CheckDependencies());
        }
    }
}
