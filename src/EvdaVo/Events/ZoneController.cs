/*
 * Drives one zone: when the player enters its trigger collider it runs the actions of the current
 * track, and on exit it stops them. SetZone loads and sorts the zone's tracks, then attaches a
 * TriggerController to the child of the StagesController's stages group named by the zone's
 * TriggerCode. While the player is inside, PlayerController's prev and next events step through
 * the tracks. On each step, PlayTrack starts only the actions the new track adds and stops the
 * ones it drops. All starting and stopping goes through the ActionsController as coroutines on
 * this object.
 */
using Firebase.Analytics;
using Firebase.Firestore;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvdaVo.Database;
using EvdaVo.Models;
using EvdaVo.Stages;
using EvdaVo.Components;

namespace EvdaVo.Events
{
    public class ZoneController : MonoBehaviour
    {
        #region Variables
        private Zone _currentZone;
        private ActionsController _actionsController;

        private List<Track> _tracks = new List<Track>();
        /// <summary>
        /// Position of _currentTrack in the sorted _tracks; it starts at 0 because SetZone picks
        /// the first sorted track.
        /// </summary>
        private int _currentTrackIndex = 0;
        /// <summary>
        /// Track that was current before the last skip, used by PlayTrack to work out what to start
        /// and stop; null until the first skip and again after each exit.
        /// </summary>
        public Track _prevTrack;
        public Track _currentTrack;

        /// <summary>
        /// Ids listed here are left out of every list GetActionsToRun builds.
        /// </summary>
        private List<string> _runningActions = new List<string>();
        private List<string> _videosPlaying = new List<string>();

        private StagesController _stagesController;

        /// <summary>
        /// True while the skip handlers are attached to PlayerController's events, so OnDestroy
        /// removes them only in that case.
        /// </summary>
        private bool _suscribed = false;
        #endregion

        #region Monobehavior Callbacks
        /// <summary>
        /// PlayerController's events are static and would keep calling this component after it is
        /// gone, so the skip handlers are detached here. StopActions(false) stops the running
        /// actions without starting placeholders.
        /// </summary>
        private void OnDestroy()
        {
            UnsetTriggers();
            if (_tracks.Count > 0 && _suscribed)
            {
                PlayerController.OnPrevTrack -= PrevTrack;
                PlayerController.OnNextTrack -= NextTrack;
            }

            StopActions(false);
            StopPlaceholders();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before any trigger fires, and only once, because it appends to _tracks.
        /// </summary>
        public void SetZone(Zone zone, ActionsController actionsController)
        {
            _currentZone = zone;
            _actionsController = actionsController;
            _actionsController.SetZone(this);
            // The StagesController is looked up on this same object; without one, SetTriggers only
            // logs, and StopActions and StopPlaceholders return early.
            _stagesController = this.gameObject.GetComponent<StagesController>();


            if (zone.TracksIds != null && zone.TracksIds.Count > 0)
            {
                foreach (var id in zone.TracksIds)
                {
                    _tracks.Add(DataController.Instance.tracks.Records.Find(t => t.Id == id));
                }
            }


            if (_tracks.Count > 0)
            {
                // Tracks play in ascending Sort order; OrderBy is stable, so tracks with equal
                // Sort values keep the zone's id order.
                _tracks = _tracks.OrderBy(o => o.Sort).ToList();

                _currentTrack = _tracks.First();
            }

            if(_currentZone != null)
            {    
                SetTriggers();
            }
            
        }

    
        #endregion Public Methods

        /// <summary>
        /// Steps back with wraparound, so with three tracks index 0 moves to 2; the old track is
        /// kept so PlayTrack can diff.
        /// </summary>
        public void PrevTrack()
        {
            if (_tracks.Count == 0) return;

            _prevTrack = _currentTrack;

            if (_currentTrackIndex > 0)
            {
                _currentTrackIndex--;
            }
            else
            {
                _currentTrackIndex = _tracks.Count - 1;
            }


            _currentTrack = _tracks[_currentTrackIndex];

            PlayTrack();
        }

        /// <summary>
        /// Steps forward with wraparound, so with three tracks index 1 moves to 2 and index 2 moves
        /// to 0.
        /// </summary>
        public void NextTrack()
        {
            if (_tracks.Count == 0) return;

            _prevTrack = _currentTrack;

            if (_currentTrackIndex < _tracks.Count - 1)
            {
                _currentTrackIndex++;
            }
            else
            {
                _currentTrackIndex = 0;
            }

            _currentTrack = _tracks[_currentTrackIndex];

            PlayTrack();
        }

        public void SetTriggers() 
        {
            if (_stagesController != null && _stagesController._stagesGroup != null)
            {
                // Transform.Find takes a child name or a slash path under the stages group;
                // SetActive(true) switches the collider on so it can report enters and exits.
                var collider = _stagesController._stagesGroup.transform.Find(_currentZone.TriggerCode).gameObject;
                collider.SetActive(true);
                // A new TriggerController is added on each call, and its enter and exit events
                // feed TriggerEnter and TriggerExit.
                var zoneTrigger = collider.AddComponent<TriggerController>();
                zoneTrigger.StageTriggerEnter += TriggerEnter;
                zoneTrigger.StageTriggerExit += TriggerExit;
            }
            else
            {
                Debug.Log("Zone " + _currentZone.Code + " has no StagesController " + this.gameObject.name);
            }
        }

        public void UnsetTriggers()
        {
            _stagesController = this.gameObject.GetComponent<StagesController>();
            if (_stagesController != null && _stagesController._stagesGroup != null)
            {
                var collider = _stagesController._stagesGroup.transform.Find(_currentZone.TriggerCode).gameObject;
                // GetComponent returns the first TriggerController on the collider, so the
                // handlers are removed from that one.
                var zoneTrigger = collider.GetComponent<TriggerController>();
                zoneTrigger.StageTriggerEnter -= TriggerEnter;
                zoneTrigger.StageTriggerExit -= TriggerExit;
            }
        }
        /// <summary>
        /// The skip handlers are added only for zones with tracks, once however many enters come
        /// before an exit.
        /// </summary>
        public void TriggerEnter(string mesh)
        {
            if (_tracks.Count > 0)
            {
                PlayerController.OnPrevTrack -= PrevTrack;
                PlayerController.OnNextTrack -= NextTrack;
                PlayerController.OnPrevTrack += PrevTrack;
                PlayerController.OnNextTrack += NextTrack;
                _suscribed = true;
            }


            // With no tracks, _currentTrack is null, so PlayTrack runs the zone's own action lists
            // and logs no analytics.
            PlayTrack();

        }

        /// <summary>
        /// Detaches the skip handlers and stops the current actions; StopActions is called with
        /// placeholders on, so PlayPlaceholders starts before StopPlaceholders runs.
        /// </summary>
        public void TriggerExit(string mesh)
        {
            if (_tracks.Count > 0)
            {
                PlayerController.OnPrevTrack -= PrevTrack;
                PlayerController.OnNextTrack -= NextTrack;
                _suscribed = false;
            }

            StopActions();
            StopPlaceholders();
            // The next enter plays the whole current track, not only what differs from this one.
            _prevTrack = null;

        }

        /// <summary>
        /// Without a track, collects the zone's ActionsIds and then its SubActionsIds. With a
        /// track, collects the track's ActionsIds, SubActionsIds, ZoneActionsIds and
        /// ZoneSubActionsIds in that order. Ids in _runningActions are skipped, and a repeated id
        /// is kept once at its first place: lists [a,b] and [b,c] give [a,b,c]. Null or empty lists
        /// add nothing, so the result may be empty.
        /// </summary>
        public List<string> GetActionsToRun(Track track = null)
        {
            List<string> actions = new List<string>();

            if (track == null)
            {
                if (_currentZone.ActionsIds != null && _currentZone.ActionsIds.Count > 0)
                {
                    foreach (var id in _currentZone.ActionsIds)
                    {
                        if (!_runningActions.Contains(id) && !actions.Contains(id))
                        {
                            actions.Add(id);
                        }
                    }
                }

                if (_currentZone.SubActionsIds != null && _currentZone.SubActionsIds.Count > 0)
                {
                    foreach (var id in _currentZone.SubActionsIds)
                    {
                        if (!_runningActions.Contains(id) && !actions.Contains(id))
                        {
                            actions.Add(id);
                        }
                    }
                }
            }
            else
            {
                if (track.ActionsIds != null && track.ActionsIds.Count > 0)
                {
                    foreach (var id in track.ActionsIds)
                    {
                        if (!_runningActions.Contains(id) && !actions.Contains(id))
                        {
                            actions.Add(id);
                        }
                    }
                }
                if (track.SubActionsIds != null && track.SubActionsIds.Count > 0)
                {
                   
                    foreach (var id in track.SubActionsIds)
                    {
                        if (!_runningActions.Contains(id) && !actions.Contains(id))
                        {
                            actions.Add(id);
                        }
                    }

                }
                if (track.ZoneActionsIds != null && track.ZoneActionsIds.Count > 0)
                {
                    foreach (var id in track.ZoneActionsIds)
                    {
                        if (!_runningActions.Contains(id) && !actions.Contains(id))
                        {
                            actions.Add(id);
                        }
                    }
                }
                if (track.ZoneSubActionsIds != null && track.ZoneSubActionsIds.Count > 0)
                {
                   
                    foreach (var id in track.ZoneSubActionsIds)
                    {
                        if (!_runningActions.Contains(id) && !actions.Contains(id))
                        {
                            actions.Add(id);
                        }
                    }
                }
            }

            return actions;
        }

        public void PlayPlaceholders()
        {
            List<string> actions = new List<string>();

            if (_currentTrack != null)
            {
                actions = GetActionsToRun(_currentTrack);
            }
            else
            {
                actions = GetActionsToRun();
            }

            // Unity can't start a coroutine on an inactive object, so this object and the stages
            // group must both be active.
            if (this.gameObject.activeSelf && _stagesController != null && _stagesController._stagesGroup.gameObject.activeSelf)
            {
                StartCoroutine(_actionsController.RunPlaceholders(actions, _stagesController._stagesGroup.transform, this.gameObject));
            }


        }

        public void PlayTrack()
        {
            List<string> actions = new List<string>();
            List<string> actionsToStop = new List<string>();

            // Diffs only when switching between two different tracks: previous [a,b] and new [b,c]
            // start c, stop a and leave b running. Otherwise, as after an exit when _prevTrack is
            // null, the whole current track runs.
            if (_prevTrack != null && _currentTrack != null && _prevTrack.Id != _currentTrack.Id)
            {
                //gets actions for previus track that are not list in actions for new track
                List<string> previusActions = GetActionsToRun(_prevTrack);
                List<string> newActions = GetActionsToRun(_currentTrack);

                foreach (var a in newActions)
                {
                    if (!previusActions.Contains(a))
                    {
                        actions.Add(a);
                    }
                }

                foreach (var p in previusActions)
                {
                    if ( !actions.Contains(p) && !newActions.Contains(p))
                    {
                        actionsToStop.Add(p);
                    }
                }


            }
            else
            {
                actions = GetActionsToRun(_currentTrack);
            }

            if (actionsToStop.Count > 0)
            {
                _actionsController.StopActionsFromTrack(actionsToStop, _stagesController._stagesGroup.transform, this.gameObject);
            }

            // Logs a track_play analytics event with the track's code and id; nothing is logged
            // when the zone has no tracks.
            if (_currentTrack != null)
            {
                Parameter[] analyticsParameters =
                {

                        new Parameter("track_name", _currentTrack.Code),
                        new Parameter("track_id", _currentTrack.Id)

                };
                FirebaseAnalytics.LogEvent("track_play", analyticsParameters);
            }
           
            // The run list may be empty, for example when the two tracks share every action.
            StartCoroutine(_actionsController.RunActionsFromTrack(actions, _stagesController._stagesGroup.transform, this.gameObject));
        }

        /// <summary>
        /// Chooses what to stop: the current track's actions, else the previous track's, else the
        /// zone's own. With the default true it then starts the placeholders.
        /// </summary>
        public void StopActions(bool placeholders = true)
        {
            if(_stagesController == null)
            {
                return;
            }
            if (_currentTrack != null)
            {
                _actionsController.StopActionsFromTrack(GetActionsToRun(_currentTrack), _stagesController._stagesGroup.transform, this.gameObject);
            }
            else if (_prevTrack != null)
            {
                _actionsController.StopActionsFromTrack(GetActionsToRun(_prevTrack), _stagesController._stagesGroup.transform, this.gameObject);
            }
            else
            {
                _actionsController.StopActionsFromTrack(GetActionsToRun(), _stagesController._stagesGroup.transform, this.gameObject);
            }

            if(placeholders)
            {
                PlayPlaceholders();
            }
        }

        /// <summary>
        /// Stops placeholders for the current track's actions, or for the zone's own actions when
        /// there is no track; unlike StopActions, it never falls back to _prevTrack.
        /// </summary>
        public void StopPlaceholders()
        {
            if(_stagesController == null)
            {
                return;
            }
            if (_currentTrack != null)
            {
                _actionsController.StopPlaceholdersFromTrack(GetActionsToRun(_currentTrack), _stagesController._stagesGroup.transform, this.gameObject);
            }
            else
            {
                _actionsController.StopPlaceholdersFromTrack(GetActionsToRun(), _stagesController._stagesGroup.transform, this.gameObject);
            }
        }


       
    }
}
