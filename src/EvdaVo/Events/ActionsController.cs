/*
 * Turns action records, looked up by id in DataController, into content on named children of a
 * stage group by starting ContentManager coroutines. Placeholder calls show thumbnails and may
 * switch on an extras child; track calls play the content, and their stop counterparts undo each.
 * RunActionsFromTrack clears _videosPlaying and subscribes to ContentManager.OnFinishedPlaying.
 * RunActionFromTrack then records the VideoId of each videoClips and greenScreen action, so
 * VideoFinishedPlaying can call NextTrack on the zone given to SetZone. StopActionsFromTrack
 * clears the list and unsubscribes, so no finish event advances the track afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Analytics;
using EvdaVo.Database;
using EvdaVo.Models;
using EvdaVo.Stages;
using Action = EvdaVo.Models.Action;
using Event = EvdaVo.Models.Event;
using EvdaVo.Components;


namespace EvdaVo.Events
{
    /// <summary>
    /// Applies track actions to meshes in a stage group. VideoId is checked first, then ImageId,
    /// then EventId. The child named by MeshContentCode receives content only if it has a
    /// Renderer.
    /// </summary>
    public class ActionsController : MonoBehaviour
    {
        private Dictionary<string, List<string>> _activeMeshes = new Dictionary<string, List<string>>();
        /// <summary>
        /// VideoIds whose end advances the track. Only videoClips and greenScreen actions add to
        /// it, so visuals and images never trigger NextTrack. It is cleared when a track starts or
        /// stops, and only membership is checked, so duplicates change nothing.
        /// </summary>
        private List<string> _videosPlaying = new List<string>();
        /// <summary>
        /// Stays null until SetZone is called; while it is null, finished videos advance nothing.
        /// </summary>
        private ZoneController _zoneController;

        public void SetZone(ZoneController zoneController)
        {
            _zoneController = zoneController;
        }
        
        /// <summary>
        /// Only ever activates the extras child and never hides it. It does nothing when the action
        /// is null, the prefab has no StagesController, the group is null, MeshExtrasCode is empty
        /// or no child matches.
        /// </summary>
        public void ProcessExtras(Action action, GameObject prefab)
        {
            if (action == null) return;
            
            StagesController stagesController = prefab.GetComponent<StagesController>();
            if (stagesController != null && stagesController._stagesGroup != null && !string.IsNullOrEmpty(action.MeshExtrasCode))
            {
                // Transform.Find matches a direct child by name, or a slash-separated path such as
                // "A/B".
                Transform extras = stagesController._stagesGroup.transform.Find(action.MeshExtrasCode);
                if (extras != null)
                {
                    extras.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Waits for the end of the current frame, then handles one id at a time: it starts the
        /// thumbnail coroutine, waits a frame, activates extras and waits another frame. Three ids
        /// therefore take about six frames. An id with no record yields a null action, which both
        /// calls ignore.
        /// </summary>
        public IEnumerator RunPlaceholders(List<string> ids, Transform stagesGroup, GameObject prefab)
        {
            yield return new WaitForEndOfFrame();

            foreach (string id in ids)
            {
                // The coroutine runs on this component, so deactivating this GameObject or
                // destroying the component also stops any pending thumbnail work.
                StartCoroutine(RunPlaceholder(DataController.Instance.actions.Records.Find(a => a.Id == id), stagesGroup, prefab));
                yield return null;
                
                // The action is looked up by id a second time here rather than reused from the
                // line above.
                ProcessExtras(DataController.Instance.actions.Records.Find(a => a.Id == id), prefab);

                yield return null;
            }
        }
        
        /// <summary>
        /// Shows thumbnails instead of playing content. It is chosen by which id is set, then by
        /// TypeCode; a TypeCode with no matching case, a missing child or a child without a
        /// Renderer leaves the mesh unchanged.
        /// </summary>
        public IEnumerator RunPlaceholder(Action action, Transform stagesGroup, GameObject prefab)
        {            
            if (action == null || stagesGroup == null || prefab == null) yield break;
            
            // check the type of the action
            if (!string.IsNullOrEmpty(action.VideoId)) // LOOK FOR VIDEOS
            {
                Transform parentOfMeshes = stagesGroup.Find(action.MeshContentCode);
                
                if (parentOfMeshes == null) yield break;
                
                GameObject objectWithContent = parentOfMeshes.gameObject;
                
                if (objectWithContent.GetComponent<Renderer>() != null)
                {   
                    switch (action.TypeCode)
                    {
                        case "visuals":
                            // List.Find returns null when no video has this id, and that null is
                            // handed to ContentManager as is.
                            StartCoroutine(ContentManager.Instance.SetVideoThumbnail(DataController.Instance.videos.Records.Find(v => v.Id == action.VideoId), objectWithContent,action.Aim));
                            break;
                        case "videoClips":
                            StartCoroutine(ContentManager.Instance.SetVideoThumbnail(DataController.Instance.videos.Records.Find(v => v.Id == action.VideoId), objectWithContent, action.Aim));
                            break;
                        // The greenScreen thumbnail is looked up among images by ImageId, even
                        // though this branch is entered because VideoId is set.
                        case "greenScreen":
                            StartCoroutine(ContentManager.Instance.SetHologramThumbnail(DataController.Instance.images.Records.Find(v => v.Id == action.ImageId), objectWithContent, action.Aim));
                            break;
                    }
                }
            } 
            else if (!string.IsNullOrEmpty(action.ImageId)) // LOOK FOR IMAGES
            {
                // Reached only when VideoId is empty, so an action with both ids set is treated as
                // a video.
                Transform parentOfMeshes = stagesGroup.Find(action.MeshContentCode);
                if (parentOfMeshes == null) yield break;

                GameObject objectWithContent = parentOfMeshes.gameObject;
                
                if (objectWithContent.GetComponent<Renderer>() != null)
                {   
                    switch (action.TypeCode)
                    {
                        case "images":
                            StartCoroutine(ContentManager.Instance.SetImageThumbnail(DataController.Instance.images.Records.Find(i => i.Id == action.ImageId), objectWithContent, action.Aim));
                            break;
                    }
                }
            }

            yield return null;
        } 
        
        /// <summary>
        /// Handler for ContentManager.OnFinishedPlaying. Only ids recorded for the current track,
        /// with a zone set, move to the next track.
        /// </summary>
        public void VideoFinishedPlaying(string id) {
            if (_videosPlaying.Contains(id) && _zoneController != null) {
                _zoneController.NextTrack();
            }
        }
        
        public IEnumerator RunActionsFromTrack(List<string> ids, Transform stagesGroup, GameObject prefab)
        {
            // Clearing first drops ids from a previous track, so a late finish of one of its
            // videos cannot advance this track.
            _videosPlaying.Clear();

            ContentManager.OnFinishedPlaying += VideoFinishedPlaying;
            
            foreach (string id in ids)
            {
                // Each action coroutine is started one frame apart and runs on its own; this loop
                // does not wait for any of them to finish.
                StartCoroutine(RunActionFromTrack(DataController.Instance.actions.Records.Find(a => a.Id == id), stagesGroup, prefab));
                yield return null;
            }
        }
        
        /// <summary>
        /// Logs the analytics event before any content is resolved, so a run is counted even when
        /// its mesh or record is missing. After that it follows the same VideoId, ImageId, EventId
        /// order as RunPlaceholder, but plays content instead of showing thumbnails.
        /// </summary>
        public IEnumerator RunActionFromTrack(Action action, Transform stagesGroup, GameObject prefab)
        {
            if (action == null || stagesGroup == null || prefab == null) yield break;
            
            // Firebase Analytics
            if (action != null)
            {
                Parameter[] ActionRunParameters = {
                    new Parameter("action_id", action.Id)
                };
                FirebaseAnalytics.LogEvent("action_run", ActionRunParameters);
            }

            // check the type of the action
            if (!string.IsNullOrEmpty(action.VideoId)) // LOOK FOR VIDEOS
            {
                Transform parentOfMeshes = stagesGroup.Find(action.MeshContentCode);
                
                if (parentOfMeshes == null) yield break;
                GameObject objectWithContent = parentOfMeshes.gameObject;
                
                if (objectWithContent.GetComponent<Renderer>() != null)
                {   
                    switch (action.TypeCode)
                    {
                        case "visuals":
                            StartCoroutine(ContentManager.Instance.SetVisual(DataController.Instance.videos.Records.Find(v => v.Id == action.VideoId), objectWithContent, false, action.Aim));
                            break;
                        case "videoClips":
                            StartCoroutine(ContentManager.Instance.SetVideoClip(DataController.Instance.videos.Records.Find(v => v.Id == action.VideoId), objectWithContent, true, action.Aim));
                            // Recording the id here is what lets this clip's finish call
                            // NextTrack.
                            _videosPlaying.Add(action.VideoId);
                            break;
                        case "greenScreen":
                            StartCoroutine(ContentManager.Instance.SetGreenScreen(DataController.Instance.videos.Records.Find(v => v.Id == action.VideoId), objectWithContent, true, action.Aim));
                            _videosPlaying.Add(action.VideoId);
                            break;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(action.ImageId)) // LOOK FOR IMAGES
            {
                Transform parentOfMeshes = stagesGroup.Find(action.MeshContentCode);
                if(parentOfMeshes == null) yield break;
                
                GameObject objectWithContent = parentOfMeshes.gameObject;
                    
                if (objectWithContent.GetComponent<Renderer>() != null)
                {   
                    switch (action.TypeCode)
                    {
                        case "images":
                            // Images pass neither Aim nor true flags, unlike the video cases.
                            StartCoroutine(ContentManager.Instance.SetImage(DataController.Instance.images.Records.Find(i => i.Id == action.ImageId), objectWithContent, false, false));
                            break;
                    }
                }
            } else if (!string.IsNullOrEmpty(action.EventId)) {
                Debug.Log("Setup Teleporter " + action.Id);
                
                Event teleportEvent = DataController.Instance.events.Records.Find(e => e.Id == action.EventId);
                if (teleportEvent == null) yield break;

                if (action.TypeCode == "teleporter") {
                    // Each teleporter run adds another GlobalTeleporter component to this
                    // GameObject before calling Teleport.
                    gameObject.AddComponent<GlobalTeleporter>().Teleport(teleportEvent);
                }
            }

            yield return null;
        }

        /// <summary>
        /// Runs synchronously, unlike the coroutine-based run methods.
        /// </summary>
        public void StopPlaceholdersFromTrack(List<string> ids, Transform stagesGroup, GameObject prefab)
        {
            foreach (string id in ids)
            {
                StopPlaceholderFromTrack(DataController.Instance.actions.Records.Find(a => a.Id == id), stagesGroup, prefab);
            }
        }
        
        /// <summary>
        /// Stops thumbnails by content id alone, with no mesh lookup, so a null stagesGroup or
        /// prefab does not stop it. A video-typed action with any other TypeCode, and any event
        /// action, is left alone.
        /// </summary>
        public void StopPlaceholderFromTrack(Action action, Transform stagesGroup, GameObject prefab)
        {
            if (action == null) return;
            
            if (!string.IsNullOrEmpty(action.VideoId))
            {
                switch (action.TypeCode)
                {
                    case "visuals":
                        ContentManager.Instance.StopThumbnail(action.VideoId);
                        break;
                    case "videoClips":
                        ContentManager.Instance.StopThumbnail(action.VideoId);
                        break;
                    case "greenScreen":
                        ContentManager.Instance.StopThumbnail(action.VideoId);
                        break;
                }
            }
            else if (!string.IsNullOrEmpty(action.ImageId))
            {
                switch (action.TypeCode)
                {
                    case "images":
                        ContentManager.Instance.StopThumbnail(action.ImageId);
                        break;
                }
            }
        }

        /// <summary>
        /// The list is cleared and the handler removed before any content is stopped, so a finish
        /// event raised while stopping cannot reach NextTrack.
        /// </summary>
        public void StopActionsFromTrack(List<string> ids, Transform stagesGroup, GameObject prefab)
        {
            _videosPlaying.Clear();

            ContentManager.OnFinishedPlaying -= VideoFinishedPlaying;
            
            foreach (string id in ids)
            {
                StopActionFromTrack(DataController.Instance.actions.Records.Find(a => a.Id == id), stagesGroup, prefab);
            }
        }
        
        /// <summary>
        /// Undoes RunActionFromTrack's video and image cases on the same child. It returns early if
        /// any argument is null, and teleporter actions have nothing to stop.
        /// </summary>
        public void StopActionFromTrack(Action action, Transform stagesGroup, GameObject prefab)
        {
            if (action == null || stagesGroup == null || prefab == null) return;
            
            // check the type of the action
            if (!string.IsNullOrEmpty(action.VideoId)) // LOOK FOR VIDEOS
            {
                Transform parentOfMeshes = stagesGroup.Find(action.MeshContentCode);
                if (parentOfMeshes == null) return;

                GameObject objectWithContent = parentOfMeshes.gameObject;
                
                if (objectWithContent.GetComponent<Renderer>() != null)
                {   
                    switch (action.TypeCode)
                    {
                        case "visuals":
                            ContentManager.Instance.StopVisual(DataController.Instance.videos.Records.Find(v => v.Id == action.VideoId), objectWithContent);
                            break;
                        case "videoClips":
                            ContentManager.Instance.StopVideoClip(DataController.Instance.videos.Records.Find(v => v.Id == action.VideoId), objectWithContent);
                            break;
                        case "greenScreen":
                            ContentManager.Instance.StopGreenScreen(DataController.Instance.videos.Records.Find(v => v.Id == action.VideoId), objectWithContent);
                            break;
                    }
                }
            } 
            else if (!string.IsNullOrEmpty(action.ImageId)) // LOOK FOR IMAGES
            {
                Transform parentOfMeshes = stagesGroup.Find(action.MeshContentCode);
                if (parentOfMeshes == null) return;
                
                GameObject objectWithContent = parentOfMeshes.gameObject;
                
                if (objectWithContent.GetComponent<Renderer>() != null)
                {   
                    switch (action.TypeCode)
                    {
                        case "images":
                            ContentManager.Instance.StopImage(DataController.Instance.images.Records.Find(i => i.Id == action.ImageId), objectWithContent);
                            break;
                    }
                }
            }
        }
    }
}
