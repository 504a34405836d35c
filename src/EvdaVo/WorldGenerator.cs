/*
 * Builds the 3D world for the selection held by DataController: the chosen area, the areas it
 * depends on, and the player. Awake copies the selection, and Setup resolves it to one area,
 * records a festival or event visit, and calls SpawnArea. SpawnArea instantiates that area's
 * Addressables prefab at the origin as the fixed anchor, sets it up, and can start the dependency
 * spawn and the player spawn. SpawnDependencies instantiates the other areas inactive into
 * queueAreasToPlace, and PlaceAreas rotates and moves each one so that one of its doors meets a
 * door of an already placed area, then activates it. CheckDependencies later removes areas whose
 * ShouldBeSpawned is false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvdaVo.Database;
using EvdaVo.Models;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;
using EvdaVo.Areas;
using System.Linq;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using EvdaVo.Components;

namespace EvdaVo {
    public class WorldGenerator : MonoBehaviour {
        //Scene where the player is being spawn
        [Header("Setup")]
        [SerializeField] Transform _areasGroup;
        [SerializeField] GameObject _playerPrefab;
        /// <summary>
        /// Shown while loading and hidden once the player is instantiated.
        /// </summary>
        [SerializeField] public GameObject _loader;

        //Set by DataController 
        public Festival _mainFestival, _selectedFestival;
        public Complex _selectedComplex;
        public EvdaVo.Models.Event _selectedEvent;
        public Area _selectedArea;

        public GameObject _currentArea;
        public GameObject Player;
        //Pool of active areas
        [Header("Information")]
        public List<GameObject> SpawnedAreas = new List<GameObject>();
        public List<string> spawnedIds = new List<string>();
        /// <summary>
        /// Dependency areas that are instantiated but still inactive, waiting for a door to line
        /// them up with a placed area.
        /// </summary>
        public List<GameObject> queueAreasToPlace = new List<GameObject>();

        #region Singleton
        private static WorldGenerator _instance;
        public static WorldGenerator Instance {
            get {
                return _instance;
            }
        }

        /// <summary>
        /// True while a PlaceAreas pass runs, so a second pass started meanwhile exits at once and
        /// leaves its work to the requeue at the end of the running pass.
        /// </summary>
        private bool placingAreas;

        void Awake() {
            // A later instance leaves the singleton unchanged but still reads the selection and
            // runs Setup.
            if (_instance == null) {
                _instance = this;
            }
            _mainFestival = DataController.Instance.festivals.Records.Find(f => f.MainFestival);
            _selectedFestival = DataController.Instance._selectedFestival;
            _selectedComplex = DataController.Instance._selectedComplex;
            _selectedEvent = DataController.Instance._selectedEvent;
            _selectedArea = DataController.Instance._selectedArea;
            Setup();
        }
        #endregion

        /// <summary>
        /// The priority is: selected area, else the selected event's area, else the festival's main
        /// event's area, else the complex's main area. With nothing selected, nothing is spawned.
        /// Only the event and festival cases record a visit.
        /// </summary>
        public void Setup() {
            if (_selectedArea != null) {
                SpawnArea(_selectedArea, true, true);
            }
            else {
                if (_selectedEvent != null) {
                    VMCurrentUser.Instance.VisitEvent(_selectedEvent.Id);
                    SpawnArea(DataController.Instance.areas.Records.Find(a => a.Id == _selectedEvent.AreaId), true, true);
                }
                else if (_selectedFestival != null) {
                    VMCurrentUser.Instance.VisitFestival(_selectedFestival.Id);

                    var evnt = DataController.Instance.events.Records.Find(a => a.Id == _selectedFestival.MainEventId);

                    // If the festival's main event is not in the records, no area is found and
                    // SpawnArea goes back to the Menu.
                    SpawnArea(DataController.Instance.areas.Records.Find(a => a.Id == evnt?.AreaId), true, true);
                }
                else if (_selectedComplex != null) {
                    // A complex whose MainAreaId matches no record gives a null area, which sends
                    // SpawnArea back to the Menu scene.
                    SpawnArea(DataController.Instance.areas.Records.Find(a => a.Id == _selectedComplex.MainAreaId), true, true);
                }
            }

        }

        #region Player
        /// <summary>
        /// Waits 5 seconds on mobile or 2.5 seconds elsewhere, then spawns the player at the area's
        /// spawn point and points RotationConstraint at the player's first-person transform.
        /// </summary>
        public IEnumerator SpawnPlayer(Transform spawnPoint) {
            if (DataController.Instance.isMobile) {
                //It takes more time to load Mobile versions
                yield return new WaitForSeconds(5f);
            }
            else {
                yield return new WaitForSeconds(2.5f);
            }

            Player = Instantiate(_playerPrefab, spawnPoint.position, spawnPoint.rotation);
            _loader.SetActive(false);
            RotationConstraint.Instance.lookAt = Player.GetComponent<PlayerController>()._firstPerson.transform;
            yield break;
        }

        public void RespawnPlayer() {

        }
        #endregion


        /// <summary>
        /// async void: callers cannot await it, so the area, its dependencies and the player finish
        /// in later frames.
        /// </summary>
        public async void SpawnArea(Area area, bool spawnPlayer = false, bool shouldSpawnDependencies = false) {
            if (area == null) {
                Debug.Log("There is an error, this area is null");
                //If area doesn't exist
                //Redirect to MainMenu
                SceneManager.LoadScene("Menu");
                return;
            }

            // The spawnedIds check is made before the Addressables awaits, and the id is added
            // only after instantiation.
            if (spawnedIds.Contains(area.Id)) {
                // Area already spawned
                return;
            }

            AsyncOperationHandle<IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>> locationsHandle = Addressables.LoadResourceLocationsAsync(area.MainPrefab);

            await locationsHandle.Task;

            // An address with no resource locations has no prefab to load, so the handle is
            // released and the player is sent back to the Menu.
            if (locationsHandle.Result.Count == 0) {
                Debug.Log($"The area {area.Code} has no prefab?? {area.MainPrefab}");
                Addressables.Release(locationsHandle);
                //If area has no prefab
                //Redirect to MainMenu
                SceneManager.LoadScene("Menu");
                return;
            }

            // The locations handle is released only after instantiation has used its first
            // location.
            GameObject areaGO = await Addressables.InstantiateAsync(locationsHandle.Result.First(), Vector3.zero, Quaternion.identity).Task;
            Addressables.Release(locationsHandle);
            // The main area stays at the origin and counts as placed, making it the anchor that
            // dependency doors are aligned to in PlaceAreas.
            area.isPlaced = true;
            areaGO.name = area.Id;

            //Set Parent and save Map in Pool
            areaGO.transform.SetParent(_areasGroup);
            SpawnedAreas.Add(areaGO);
            spawnedIds.Add(area.Id);

            AreaController areaController = areaGO.GetComponent<AreaController>();

            if (areaController != null) {
                areaController.Setup(area);

                //If asked, recursively spawn area's dependencies
                if (area.Dependencies != null && area.Dependencies.Count > 0 && shouldSpawnDependencies) {
                    SpawnDependencies(area);
                }

                //Spawn and Place the player
                if (spawnPlayer) {
                    // The player spawn also needs the AreaController, because it reads spawnPoint
                    // from it.
                    StartCoroutine(SpawnPlayer(areaController.spawnPoint.transform));
                }
            }
        }

        //Will be called after an area is spawned to mark all areas with a door that goes to the selected one
        public async void SpawnDependencies(Area area) {
            // Each dependency id that is not yet spawned is instantiated at the origin; ids with
            // no matching area record are skipped. The loads run one after another because each
            // await finishes before the next id.
            foreach (var areaId in area.Dependencies) {
                if (!spawnedIds.Contains(areaId)) {

                    Area spawnArea = DataController.Instance.areas.Records.Find(a => a.Id == areaId);
                    if (spawnArea == null) continue;

                    AsyncOperationHandle<IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>> locationsHandle = Addressables.LoadResourceLocationsAsync(spawnArea.MainPrefab);
                    await locationsHandle.Task;

                    if (locationsHandle.Result.Count == 0) {
                        Debug.Log($"The area {area.Code} has no prefab?? {spawnArea.MainPrefab}");
                        Addressables.Release(locationsHandle);
                        // A dependency without a prefab is skipped; the ones after it are still
                        // spawned and placed.
                        continue;
                    }

                    GameObject areaGO = await Addressables.InstantiateAsync(locationsHandle.Result.First(), Vector3.zero, Quaternion.identity).Task;
                    Addressables.Release(locationsHandle);

                    // Kept inactive and not set up until PlaceAreas has aligned it; its isPlaced
                    // stays false so PlaceAreas will handle it.
                    areaGO.SetActive(false);
                    areaGO.name = spawnArea.Id;
                    areaGO.transform.SetParent(_areasGroup);
                    SpawnedAreas.Add(areaGO);

                    queueAreasToPlace.Add(areaGO);
                    spawnedIds.Add(spawnArea.Id);
                }
            }

            //Place Areas, there might be an issue since it has to wait a bit!
            StartCoroutine(PlaceAreas());
        }



        /// <summary>
        /// After a 4-second delay, despawns each active area whose ShouldBeSpawned now returns
        /// false. Its events controller is destroyed first, it is taken out of the placement queue,
        /// and isPlaced is reset so a later spawn places it again.
        /// </summary>
        public IEnumerator CheckDependencies() {
            yield return new WaitForSeconds(4f);

            // Removals are collected and applied after the loop, because removing from spawnedIds
            // while enumerating it would throw InvalidOperationException.
            List<string> despawnedIds = new List<string>();
            List<GameObject> despawnedAreas = new List<GameObject>();

            foreach (var id in spawnedIds) {
                Area area = DataController.Instance.areas.Records.Find(a => a.Id == id);
                GameObject areaGO = SpawnedAreas.Find(g => g.name == id);

                if (area.ShouldBeSpawned() == false && areaGO.activeSelf) {
                    AreaController areaController = areaGO.GetComponent<AreaController>();

                    if (areaController != null && areaController._eventsController != null) {
                        areaController._eventsController.Destroy();
                    }


                    //Destroy
                    if (queueAreasToPlace.Contains(areaGO)) {
                        queueAreasToPlace.Remove(areaGO);
                    }

                    despawnedAreas.Add(areaGO);
                    despawnedIds.Add(id);
                    area.isPlaced = false;
                }
            }

            //Remove despawned elements
            foreach (var id in despawnedIds) {
                spawnedIds.Remove(id);
            }

            foreach (GameObject go in despawnedAreas) {
                SpawnedAreas.Remove(go);
                Destroy(go);
                Addressables.ReleaseInstance(go);
            }
        }

        /// <summary>
        /// Each pass works on a snapshot of the queue, so areas queued during the pass wait for the
        /// next one. An area is placed through the first of its doors whose destination area is
        /// spawned, placed and has a matching door object on both sides.
        /// </summary>
        public IEnumerator PlaceAreas(int count = 0) {
            if (placingAreas) {
                yield break;
            }

            placingAreas = true;
            List<GameObject> placedAreas = new List<GameObject>();
            List<GameObject> areasToPlace = new List<GameObject>(queueAreasToPlace);
            queueAreasToPlace.Clear();

            foreach (GameObject to_areaGO in areasToPlace) {

                if (to_areaGO == null || placedAreas.Contains(to_areaGO)) {
                    continue;
                }

                Area to_area = DataController.Instance.areas.Records.Find(a => a.Id == to_areaGO.name);
                if (to_area == null || to_area.isPlaced == true) {
                    // Area already instantiate
                    continue;
                }

                // door.Code names the door child inside the area being placed, and
                // DoorDestinyAreaCode names the matching child inside the destination area.
                List<Models.Door> doors = DataController.Instance.doors.Records.FindAll(d => d.AreaId == to_areaGO.name);
                AreaController to_areaController = to_areaGO.GetComponent<AreaController>();


                foreach (Models.Door door in doors) {
                    if (spawnedIds.Contains(door.DoorDestinyAreaId) == false) {
                        continue;
                    }
                    Area area = DataController.Instance.areas.Records.Find(a => a.Id == door.DoorDestinyAreaId);


                    //Get the spawn area
                    GameObject areaGO = SpawnedAreas.Find(s => s.name == door.DoorDestinyAreaId);

                    // Once to_area is placed through one door, this check skips its remaining
                    // doors.
                    if (area.isPlaced == false || to_area.isPlaced == true || areaGO == null) {
                        continue;
                    }

                    AreaController areaController = areaGO.GetComponent<AreaController>();

                    if (areaController == null || to_areaController == null) {
                        continue;
                    }

                    Transform originDoor = areaController.doorsGroup.transform.Find(door.DoorDestinyAreaCode);
                    Transform destinyDoor = to_areaController.doorsGroup.transform.Find(door.Code);

                    if (originDoor == null) {
                        Debug.Log($"The area {areaController._area.Code} doesn't have this {door.DoorDestinyAreaCode}");
                        continue;
                    }

                    if (destinyDoor == null) {
                        Debug.Log($"The area {to_areaController._area.Code} doesn't have this {door.Code}");
                        continue;
                    }

                    // Subtracting 180 on y turns the doors to face each other: an origin door at
                    // y=90 and a destination door at y=0 give a -90 world rotation, leaving the
                    // destination door at 270, opposite the origin door.
                    Vector3 rotation = originDoor.eulerAngles - destinyDoor.eulerAngles;
                    rotation.y -= 180;

                    to_areaGO.transform.Rotate(rotation, Space.World);
                    // The root is still at the origin, so the destination door's world position is
                    // its offset from the root. An origin door at (10,0,5) and a rotated
                    // destination door at (2,0,-1) move the root to (8,0,6), which puts the two
                    // doors together.
                    to_areaGO.transform.position = originDoor.position - destinyDoor.position;
                    to_area.isPlaced = true;

                    placedAreas.Add(to_areaGO);
                    // The move is applied one frame before activation and Setup, and Setup gets a
                    // frame of its own, which spreads the work across frames.
                    yield return null;

                    to_areaGO.SetActive(true);
                    to_areaController.Setup(to_area);
                    yield return null;
                }
            }


            foreach (GameObject areaPlaced in placedAreas) {
                areasToPlace.Remove(areaPlaced);
            }

            // Areas not placed in this pass go back into the queue without duplicates, so a later
            // pass can place them once their destination area is placed.
            foreach (GameObject area in areasToPlace) {
                if (queueAreasToPlace.Contains(area) == false) {
                    queueAreasToPlace.Add(area);
                }
            }



            count++;

            // Cleared before the next pass is started, otherwise the new pass would see the flag
            // and exit at once.
            placingAreas = false;

            // Counting starts at 0, so at most 11 passes run in a chain; any areas still queued
            // after that stay inactive until another PlaceAreas call.
            if (count > 10) {
                Debug.Log("Let's prevent an infinete loop");
                yield break;
            }


            if (queueAreasToPlace.Count > 0) {
                //Keep adding our recently added areas
                StartCoroutine(PlaceAreas(count));
            }

        }

    }
}
