/*
 * Turns player input into actions in the first-person scene, reading ControlFreak2 touch buttons
 * on mobile and keyboard keys elsewhere, with both branches mapped to the same handlers. Full
 * screen switches FirstPersonAIO movement and camera off or on and shows or hides the video screen
 * to match, and the menu input loads Menu. Pause, mute and track or event navigation are broadcast
 * through static actions for other components to act on. A shared one-second cooldown flag gates
 * the menu and navigation inputs, while pause and mute toggle on every press, and mute also sets
 * the global AudioListener volume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ControlFreak2;
using CFDebug = ControlFreak2.CFDebug;
using RenderHeads.Media.AVProVideo;
using EvdaVo.Database;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using EvdaVo.Auth;

namespace EvdaVo.Components
{
    public class PlayerController : MonoBehaviour
    {
        [SerializeField]
        GameObject _touchInterface;

        [SerializeField]
        GameObject _touchInterfaceCanvas;

        [SerializeField]
        public FirstPersonAIO _firstPersonAIO;

        [SerializeField]
        public GameObject _firstPerson;

        [SerializeField]
        public GameObject _screenGroup;

        [SerializeField]
        public GameObject _screen;

        [SerializeField]
        GameObject _loader;

        [SerializeField]
        Button _closeButton;

        /// <summary>
        /// Static, so they are shared across all instances; they are raised with ?.Invoke, so a
        /// press with no subscriber does nothing. For OnMute and OnPause the bool is the new
        /// toggled state.
        /// </summary>
        public static System.Action OnPrevTrack;
        public static System.Action OnNextTrack;
        public static System.Action OnPrevEvent;
        public static System.Action OnNextEvent;
        public static System.Action<bool> OnMute;
        public static System.Action<bool> OnPause;

        UnityEngine.AudioListener _audioListener;

        /// <summary>
        /// Cooldown gate, set by any gated input and cleared one second later by CoolDown. Pressing
        /// J then K within that second fires only J; pause and mute ignore it.
        /// </summary>
        bool _shouldWait;
        /// <summary>
        /// Toggle states, both false at start, so the first press mutes or pauses; OnDestroy reads
        /// _muted to restore the volume.
        /// </summary>
        bool _muted;
        bool _paused;

        static PlayerController _instance;

        public static PlayerController Instance
        {
            get { 
                return _instance; 
            }
        }

        void Awake()
        {
            // Only the first instance to wake becomes Instance; later ones still handle input but
            // are not reachable through it.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        /// <summary>
        /// The global volume is given back when the player goes, so a mute does not outlast it.
        /// </summary>
        void OnDestroy()
        {
            if (_muted)
            {
                UnityEngine.AudioListener.volume = 1;
            }
        }

        void Start()
        {
            // On desktop the touch interface keeps whatever active state the scene gave it.
            if (DataController.Instance.isMobile)
            {
                _touchInterface.SetActive(true);
            }

            // The close button runs the same toggle as the full-screen input, but without the
            // visualsAndHolograms check.
            _closeButton.onClick.AddListener(
            () => 
                {
                    Debug.Log("Close clicked...");
                    // Movement and camera flip together, and the loader and screen follow the new
                    // value inverted. If playerCanMove was true it becomes false, the loader turns
                    // on and SetScreen(true) shows the video.
                    _firstPersonAIO.playerCanMove = !_firstPersonAIO.playerCanMove;
                    _firstPersonAIO.enableCameraMovement = !_firstPersonAIO.enableCameraMovement;
                    _loader.SetActive(!_firstPersonAIO.playerCanMove);
                    StartCoroutine(SetScreen(!_firstPersonAIO.playerCanMove));
                }
            );
        }

        /// <summary>
        /// Does all its work before its only yield, so the screen changes in the same frame
        /// StartCoroutine is called. Activating rebinds DisplayUGUI to ContentManager's full-screen
        /// material and media player; deactivating leaves them bound and only disables the display.
        /// </summary>
        IEnumerator SetScreen(bool active)
        {
            Debug.Log(string.Format("SetScreen {0}", active));
            _screenGroup.SetActive(active);
            _screen.SetActive(active);
            _screen.GetComponent<DisplayUGUI>().enabled = active;

            if (active)
            {
                _screen.GetComponent<DisplayUGUI>().material = ContentManager.Instance._fullScreenMaterial;
                _screen.GetComponent<DisplayUGUI>().CurrentMediaPlayer = ContentManager.Instance._fullScreenMP;
            }

            // On mobile the close button is shown and the touch canvas hidden while the screen is
            // up, and the reverse when it closes.
            if (DataController.Instance.isMobile)
            {
                _closeButton.gameObject.SetActive(active);
                _touchInterfaceCanvas.SetActive(!active);
            }

            yield return null;
        }

        // Update is called once per frame
        void Update()
        {
            // Mobile controls
            if (DataController.Instance.isMobile)
            {
                // Full screen
                if (CF2Input.GetButtonDown("FullScreen") && ContentManager.Instance.visualsAndHolograms > 0)
                {
                    // The three FullScreen checks are separate ifs evaluated on the same press.
                    // With a positive visualsAndHolograms count this one toggles; with a count of
                    // 0 the next one only logs.
                    _firstPersonAIO.playerCanMove = !_firstPersonAIO.playerCanMove;
                    _firstPersonAIO.enableCameraMovement = !_firstPersonAIO.enableCameraMovement;
                    _loader.SetActive(!_firstPersonAIO.playerCanMove);
                    StartCoroutine(SetScreen(!_firstPersonAIO.playerCanMove));
                }

                if (CF2Input.GetButtonDown("FullScreen") && ContentManager.Instance.visualsAndHolograms == 0)
                {
                    Debug.Log("They say you shouldn't be able to fullScreen");
                }

                // With a count of 0 and movement off, this forces movement, camera, loader and
                // screen back to the walking state. The player is then not left frozen behind a
                // screen that can no longer be toggled.
                if (CF2Input.GetButtonDown("FullScreen") && ContentManager.Instance.visualsAndHolograms == 0 && !_firstPersonAIO.playerCanMove)
                {
                    Debug.Log("They say you shouldn't be able to fullScreen, but you are not moving??? let's free you...");
                    _firstPersonAIO.playerCanMove = true;
                    _firstPersonAIO.enableCameraMovement = true;
                    _loader.SetActive(false);
                    StartCoroutine(SetScreen(false));
                }
                // Exit to menu
                if (CF2Input.GetButtonDown("Menu") && !_shouldWait)
                {
                    // Gated so a repeat press within the cooldown cannot start a second
                    // GoToMainMenu; CoolDown and the menu coroutine run side by side.
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    StartCoroutine(GoToMainMenu());
                }

                // Pause
                if (CF2Input.GetButtonDown("Pause"))
                {
                    PausePlayer();
                }

                // Mute
                if (CF2Input.GetButtonDown("Mute"))
                {
                    MutePlayer();
                }

                // Prev track 
                if (CF2Input.GetButtonDown("PrevTrack") && !_shouldWait)
                {                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    OnPrevTrack?.Invoke();
                }

                // Next Track
                if (CF2Input.GetButtonDown("NextTrack") && !_shouldWait)
                {
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    OnNextTrack?.Invoke();
                }

                // Prev Event
                if (CF2Input.GetButtonDown("PrevEvent") && !_shouldWait)
                {
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    OnPrevEvent?.Invoke();
                }

                // Next Event
                if (CF2Input.GetButtonDown("NextEvent") && !_shouldWait)
                {
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    OnNextEvent?.Invoke();
                    // Only next-event also negates ContentManager.rotation, e.g. 1 becomes -1,
                    // then 1 again on the next press; previous-event leaves it alone.
                    ContentManager.Instance.rotation = ContentManager.Instance.rotation * -1;
                }
            } else
            {
                // Full screen
                if (Input.GetKeyDown(KeyCode.F) && ContentManager.Instance.visualsAndHolograms > 0)
                {
                    _firstPersonAIO.playerCanMove = !_firstPersonAIO.playerCanMove;
                    _firstPersonAIO.enableCameraMovement = !_firstPersonAIO.enableCameraMovement;
                    _loader.SetActive(!_firstPersonAIO.playerCanMove);
                    StartCoroutine(SetScreen(!_firstPersonAIO.playerCanMove));
                }

                if (Input.GetKeyDown(KeyCode.F) && ContentManager.Instance.visualsAndHolograms == 0)
                {
                    Debug.Log("They say you shouldn't be able to fullScreen");
                }

                if (Input.GetKeyDown(KeyCode.F) && ContentManager.Instance.visualsAndHolograms == 0 && !_firstPersonAIO.playerCanMove) 
                {
                    Debug.Log("They say you shouldn't be able to fullScreen, but you are not moving??? let's free you...");
                    _firstPersonAIO.playerCanMove = true;
                    _firstPersonAIO.enableCameraMovement = true;
                    _loader.SetActive(false);
                    StartCoroutine(SetScreen(false));
                }
                // Exit to menu
                if (Input.GetKeyDown(KeyCode.Escape) && !_shouldWait)
                {
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    StartCoroutine(GoToMainMenu());
                }

                // Pause
                if (Input.GetKeyDown(KeyCode.P))
                {
                    PausePlayer();
                }

                // Mute
                if (Input.GetKeyDown(KeyCode.M))
                {
                   MutePlayer();
                }

                // Prev track 
                if (Input.GetKeyDown(KeyCode.J) && !_shouldWait)
                {
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    OnPrevTrack?.Invoke();
                }

                // Next Track
                if (Input.GetKeyDown(KeyCode.K) && !_shouldWait)
                {
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    OnNextTrack?.Invoke();
                }

                // Prev Event
                if (Input.GetKeyDown(KeyCode.U) && !_shouldWait)
                {
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    OnPrevEvent?.Invoke();
                }

                // Next Event
                if (Input.GetKeyDown(KeyCode.I) && !_shouldWait)
                {
                    _shouldWait = true;
                    StartCoroutine(CoolDown());
                    OnNextEvent?.Invoke();
                    ContentManager.Instance.rotation = ContentManager.Instance.rotation * -1;
                }
            }
        }

        /// <summary>
        /// Runs alongside the action it gates. Every gated press needs _shouldWait false, so
        /// normally only one CoolDown is pending at a time, and after 1 second the next gated press
        /// is accepted.
        /// </summary>
        IEnumerator CoolDown()
        {
            yield return new WaitForSeconds(1);
            _shouldWait = false;
        }

        /// <summary>
        /// Hides the mobile touch canvas, shows WorldGenerator's loader and waits half a second. It
        /// then unlocks the cursor and clears DataController selections before loading Menu. It
        /// polls the async load each frame and unloads World only after Menu is done.
        /// </summary>
        public IEnumerator GoToMainMenu()
        {

            if (DataController.Instance.isMobile)
            {
                _touchInterfaceCanvas.SetActive(false);
            }

            EvdaVo.WorldGenerator.Instance._loader.SetActive(true);

            // A missing Content or Circle Spinner child only skips the spinner animation; the
            // loader is still shown.
            var content = EvdaVo.WorldGenerator.Instance._loader.transform.Find("Content");

            if (content != null)
            {
                var spinner = content.Find("Circle Spinner");
                
                if (spinner != null)
                {
                    spinner.gameObject.GetComponent<Animator>().Play("Circle Spinner");
                }
            }

            yield return new WaitForSeconds(0.5f);

            CFCursor.lockState = CursorLockMode.None;

            DataController.Instance.ResetSelections();

            var asyncOperation = SceneManager.LoadSceneAsync("Menu");

            while (!asyncOperation.isDone)
                yield return null;

            SceneManager.UnloadSceneAsync("World");
        }

        /// <summary>
        /// Only flips and broadcasts the flag; pausing playback is left to OnPause subscribers, so
        /// two presses send true, then false.
        /// </summary>
        public void PausePlayer ()
        {

            _paused = !_paused;
            Debug.Log(string.Format("PlayerController, we are now paused? {0}", _paused));
            OnPause?.Invoke(_paused);
        }

        public void MutePlayer ()
        {
            // Subscribers are told first, then the global listener volume is set to 0 or 1.
            // Unmuting always restores full volume 1 rather than any earlier level.
            _muted = !_muted;
            Debug.Log(string.Format("PlayerController, we are now muted? {0}", _muted));
            OnMute?.Invoke(_muted);

            if (_muted)
            {
                // mute
                UnityEngine.AudioListener.volume = 0;
            }
            else
            {
                // Unmute
                UnityEngine.AudioListener.volume = 1;
            }
        }

    }
}
