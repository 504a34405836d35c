/*
 * Builds and tears down the media shown on scene surfaces: thumbnails and images loaded from URLs,
 * looping muted visuals, and video clips and green-screen videos played through AVPro MediaPlayer
 * components. Once per content id, each Set coroutine creates a placeholder child under the
 * matching group transform. That placeholder owns the loader or player and a shared material keyed
 * by kind and id, and the caller's surface is pointed at that material; later calls with the same
 * id reuse it. The matching Stop method finds the placeholder by id, destroys it and hides the
 * surface. Clip and green-screen players sit in _mediaPlayers so PlayerController's mute and pause
 * events reach them, and their ready event can bind the player to the full-screen display.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using UnityEngine.Networking;
using Newtonsoft.Json;
using EvdaVo;
using EvdaVo.Models;
using EvdaVo.Components;

/// <summary>
/// Class <c>ContentManager</c> is the GameObject that manages the media preview (presentation mode) lifeCycle.
/// </summary>
public class ContentManager : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Set in Awake by the first instance only; the ready handlers and other callers reach the
    /// manager through it.
    /// </summary>
    public static ContentManager Instance { get; private set; }
    /// <summary>
    /// Ids whose thumbnail placeholder exists under thumbnailsGroup. Image, video and hologram
    /// thumbnails share this list, so two kinds with the same id reuse one placeholder and one
    /// "thumbnails" material.
    /// </summary>
    [SerializeField] public List<string> createdThumbnails = new List<string>();
    /// <summary>
    /// Each of these id lists says a placeholder named after that id lives under the matching
    /// group; the Stop methods remove the id when they destroy it, which lets a later Set build it
    /// again.
    /// </summary>
    [SerializeField] public List<string> createdImages = new List<string>();
    [SerializeField] public List<string> createdVisuals = new List<string>();
    [SerializeField] public List<string> createdVideoClips = new List<string>();
    [SerializeField] public List<string> createdGreenScreen = new List<string>();

    /// <summary>
    /// Put on a surface while its image or video is still loading; the ready callbacks swap it for
    /// the content material.
    /// </summary>
    [SerializeField] private Material loadingMaterial;
    [SerializeField] private Texture2D loading;

    /// <summary>
    /// Vertical scale applied to the full-screen display: clips use it as is, so -1 flips the
    /// screen, while green screens use rotation * -1, so the same -1 gives 1.
    /// </summary>
    public int rotation = -1;

    [SerializeField] private Transform imagesGroup;

    [SerializeField] private Transform thumbnailsGroup;

    [SerializeField] private Transform visualsGroup;

    [SerializeField] private Transform videoClipsGroup;

    [SerializeField] private Transform greenScreenGroup;

    /// <summary>
    /// Raised with the name of the finished player's GameObject, which is the video id, for players
    /// created with notifyIsDonePlaying.
    /// </summary>
    public static System.Action<string> OnFinishedPlaying;

    /// <summary>
    /// Only clip and green-screen players are added here, so only they follow the mute and pause
    /// events; visuals are created muted and looping and are left alone by those handlers.
    /// </summary>
    private List<MediaPlayer> _mediaPlayers = new List<MediaPlayer>();

    /// <summary>
    /// Last mute and pause state received, applied to players created later so they match the ones
    /// already running.
    /// </summary>
    private bool muted = false;
    private bool paused = false;

    public bool canFullScreen;
    /// <summary>
    /// Counts clip and green-screen Set calls minus Stop calls, clamped so it never goes below
    /// zero.
    /// </summary>
    public int visualsAndHolograms = 0;

    /// <summary>
    /// The player currently bound to the full-screen display; a ready event from the same player
    /// skips rebinding.
    /// </summary>
    public MediaPlayer _fullScreenMP;

    public Material _fullScreenMaterial;

    /// <summary>
    /// Surface names still waiting for their first ready event (clips and green screens
    /// respectively); the ready handlers remove a name after acting on it.
    /// </summary>
    private List<string> shouldListenVC = new List<string>();
    private List<string> shouldListenGS = new List<string>();

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// Only the first instance is kept in Instance, but every instance subscribes to the player
    /// events and unsubscribes in OnDestroy.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // Static events hold the handlers, so the matching unsubscribe in OnDestroy stops them
        // being called on a destroyed manager.
        PlayerController.OnMute += MutePlayers;
        PlayerController.OnPause += PausePlayers;

    }

    /// <summary>
    /// Stores the state for players made later, then mutes or unmutes each tracked player.
    /// </summary>
    void MutePlayers(bool mute)
    {
        muted = mute;
        foreach (MediaPlayer mp in _mediaPlayers)
        {
            mp.Control.MuteAudio(mute);
        }
    }

    /// <summary>
    /// Pausing calls Pause on every tracked player and resuming calls Play on every one, regardless
    /// of whether each was playing before the pause.
    /// </summary>
    void PausePlayers(bool pause)
    {
        paused = pause;
        foreach (MediaPlayer mp in _mediaPlayers)
        {
            if (pause)
            {
                mp.Pause();
            }
            else
            {
                mp.Play();
            }
        }
    }

    private void OnDestroy()
    {
        PlayerController.OnMute -= MutePlayers;
        PlayerController.OnPause -= PausePlayers;

    }

    #endregion

    #region Entertainment Methods
    /// <summary>
    /// Shows an image's thumbnail on meshContent. The first call for an id makes the loader
    /// placeholder; later calls only reuse its material. When aim is true the surface is added once
    /// to the RotationConstraint look-at list. Returns at once, without changing anything, if the
    /// image or its thumbnail URL is empty.
    /// </summary>
    public IEnumerator SetImageThumbnail(Image image, GameObject meshContent, bool aim = false)
    {
        if (image == null || string.IsNullOrEmpty(image.Thumbnail))
        {
            yield break;
        }

        if (!createdThumbnails.Contains(image.Id))
        {
            createdThumbnails.Add(image.Id);

            // The placeholder is named after the id so StopThumbnail can find it with
            // Transform.Find.
            GameObject placeholder = new GameObject()
            {
                transform =
                {
                    parent = thumbnailsGroup
                },
                name = image.Id
            };

            placeholder.AddComponent<MeshRenderer>();
            // The surface below gets the same shared material instance, keyed by "thumbnails" and
            // the id, so both renderers share one material.
            placeholder.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", image.Id );

            SDWebImage webImage = placeholder.AddComponent<SDWebImage>();
            webImage.SetImageWithURL(image.Thumbnail);
            webImage.imageURL = image.Thumbnail;

            // The Contains check keeps a surface from being added twice when Set is called again
            // for it.
            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", image.Id);
            meshContent.SetActive(true);
        }
        else
        {
            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", image.Id);
            meshContent.SetActive(true);
        }

        yield return null;
    }

    /// <summary>
    /// Same flow as SetImageThumbnail, using the video's thumbnail URL; the second empty check
    /// repeats the first one on the copied URL.
    /// </summary>
    public IEnumerator SetVideoThumbnail(Video video, GameObject meshContent, bool aim = false)
    {
        if (video == null || string.IsNullOrEmpty(video.ThumbnailUrl))
        {
            yield break;
        }

        string url = video.ThumbnailUrl;

        if (string.IsNullOrEmpty(url))
        {
            yield break;
        }

        if (!createdThumbnails.Contains(video.Id))
        {
            createdThumbnails.Add(video.Id);

            GameObject placeholder = new GameObject();
            placeholder.transform.parent = thumbnailsGroup;
            placeholder.name = video.Id;

            // Waits one frame between creating the placeholder and adding its renderer and loader.
            yield return null;

            placeholder.AddComponent<MeshRenderer>();
            placeholder.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", video.Id);

            SDWebImage webImage = placeholder.AddComponent<SDWebImage>();
            webImage.SetImageWithURL(url);
            webImage.imageURL = url;

            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", video.Id);
            meshContent.SetActive(true);

        }
        else
        {
            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", video.Id);
            meshContent.SetActive(true);

        }

        yield return null;
    }

    /// <summary>
    /// Same flow as SetImageThumbnail, but loads the full image URL into the thumbnails material
    /// and checks Url rather than Thumbnail.
    /// </summary>
    public IEnumerator SetHologramThumbnail( Image image, GameObject meshContent, bool aim = false)
    {
        if (image == null || string.IsNullOrEmpty(image.Url))
        {
            yield break;
        }

        string url = image.Url;

        if (string.IsNullOrEmpty(url))
        {
            yield break;
        }

        if (!createdThumbnails.Contains(image.Id))
        {
            createdThumbnails.Add(image.Id);

            GameObject placeholder = new GameObject()
            {
                transform =
                {
                    parent = thumbnailsGroup
                },
                name = image.Id
            };

            placeholder.AddComponent<MeshRenderer>();
            placeholder.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", image.Id);

            SDWebImage webImage = placeholder.AddComponent<SDWebImage>();
            webImage.SetImageWithURL(url);
            webImage.imageURL = url;

            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", image.Id);
            meshContent.SetActive(true);
        }
        else
        {
            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("thumbnails", image.Id);
            meshContent.SetActive(true);
        }

        yield return null;

    }

    /// <summary>
    /// Shows a full image: the surface shows loadingMaterial until the loader reports the image
    /// size, then switches to the "images" material for the id. A reused id switches at once.
    /// Either way the image is then marked as seen for the current user; notifyIsDonePlaying is not
    /// read.
    /// </summary>
    public IEnumerator SetImage(Image image, GameObject meshContent, bool notifyIsDonePlaying = false, bool aim = false)
    {
        if (image == null || string.IsNullOrEmpty(image.Url))
        {
            yield break;
        }

        if (!createdImages.Contains(image.Id))
        {
            createdImages.Add(image.Id);

            GameObject placeholder = new GameObject()
            {
                transform =
                {
                    parent = imagesGroup
                },
                name = image.Id
            };

            placeholder.AddComponent<MeshRenderer>();
            placeholder.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("images", image.Id);

            // Placeholder material is set up first, then the surface shows the loading material
            // until the loader reports the image size.
            meshContent.GetComponent<Renderer>().sharedMaterial = loadingMaterial;

            SDWebImage webImage = placeholder.AddComponent<SDWebImage>();
            webImage.SetImageWithURL( image.Url );
            webImage.imageURL = image.Url;

            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.SetActive( true );

            // The swap is skipped when the surface has been deactivated meanwhile, for example by
            // StopImage, so a late load never shows on a hidden surface.
            webImage.OnImageSizeReady += delegate ( Vector2 loaded )
            {
                if ( meshContent.activeSelf )
                {
                    meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial( "images", image.Id );
                }
            };

        }
        else
        {
            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("images", image.Id);
            meshContent.SetActive(true);
        }

        VMCurrentUser.Instance.ImageSeen( image.Id );

    }

    /// <summary>
    /// Starts a looping, muted video on meshContent through the "visuals" material. The surface
    /// shows loadingMaterial until VisualReady sees the player is ready. Unlike SetImage this reads
    /// video without a null check, and it records the play for the current user on both branches.
    /// </summary>
    public IEnumerator SetVisual(Video video, GameObject meshContent, bool notifyIsDonePlaying = false, bool aim = false)
    {
        if (string.IsNullOrEmpty(video.ThumbnailUrl))
        {
            yield break;
        }

        if (!createdVisuals.Contains(video.Id))
        {
            createdVisuals.Add(video.Id);

            GameObject placeholder = new GameObject();
            placeholder.transform.parent = visualsGroup;
            placeholder.name = video.Id;

            placeholder.AddComponent<MeshRenderer>();
            placeholder.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("visuals", video.Id );

            meshContent.GetComponent<Renderer>().sharedMaterial = loadingMaterial;
            meshContent.SetActive(true);

            MediaPlayer mediaPlayer = placeholder.AddComponent<MediaPlayer>();
            mediaPlayer.PlatformOptionsIOS.useYpCbCr420Textures = false;
            // The third argument asks the player to start on its own once the file or URL is open.
            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, video.Url, true);

            if (notifyIsDonePlaying)
            {
                // OnVideoEvent only forwards FinishedPlaying, and a looping player set here may
                // never report it.
                mediaPlayer.Events.AddListener(OnVideoEvent);
            }

            // This listener runs on every player event; VisualReady ignores events until the ready
            // flag is set.
            mediaPlayer.Events.AddListener(delegate
            {
                VisualReady(mediaPlayer, meshContent, video);
            });

            mediaPlayer.Control.MuteAudio(true);
            mediaPlayer.Control.SetLooping(true);

            // ApplyToMaterial copies the player's frames into the shared "visuals" material, which
            // the surface uses once ready.
            ApplyToMaterial mat = placeholder.AddComponent<ApplyToMaterial>();

            mat.Player = mediaPlayer;
            mat.Material = SharedMaterials.Instance.GetMaterial("visuals", video.Id);

            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

        }
        else
        {

            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("visuals", video.Id);
            meshContent.SetActive(true);
        }

        VMCurrentUser.Instance.VideoPlayed( video.Id );

        yield return null;
    }

    /// <summary>
    /// Called for each event of a visual's player. It does nothing until m_EventFired_ReadyToPlay
    /// is true, then puts the "visuals" material on the surface and shows it. It may run on every
    /// later event as well.
    /// </summary>
    public void VisualReady(MediaPlayer mediaPlayer, GameObject meshContent, Video video)
    {
        if ((mediaPlayer == null || meshContent == null) || mediaPlayer.m_EventFired_ReadyToPlay == false)
            return;

        meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("visuals", video.Id);
        meshContent.SetActive(true);

        mediaPlayer.Events.RemoveListener(delegate
        {
            VisualReady(mediaPlayer, meshContent, video);
        });
    }

    /// <summary>
    /// Plays a clip once, without looping, on meshContent through the "videoClips" material,
    /// honouring the current mute and pause state. For stream videos it first asks GetStreamLink
    /// for a playback URL. Each call, new or reused, adds one to visualsAndHolograms and enables
    /// full screen.
    /// </summary>
    public IEnumerator SetVideoClip(Video video, GameObject meshContent, bool notifyIsDonePlaying = false, bool aim = false)
    {
        if (string.IsNullOrEmpty(video.ThumbnailUrl))
        {
            yield break;
        }

        if (!createdVideoClips.Contains(video.Id))
        {
            createdVideoClips.Add(video.Id);

            GameObject placeholder = new GameObject();
            placeholder.transform.parent = videoClipsGroup;
            placeholder.name = video.Id;

            placeholder.AddComponent<MeshRenderer>();
            placeholder.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("videoClips", video.Id);

            meshContent.GetComponent<Renderer>().sharedMaterial = loadingMaterial;
            meshContent.SetActive(true);

            // Trace: for a stream with an empty VimeoId, GetStreamLink ends without calling back,
            // url stays "" and the check below falls back to video.Url; a failed request calls
            // back with "", with the same result.
            string url = "";
            if (video.isStream)
            {
                yield return StartCoroutine( GetStreamLink( video.VimeoId, (string s) =>
                {
                    url = s;
                } ) );


                if (string.IsNullOrEmpty( url ))
                {
                    url = video.Url;
                }
            }
            else
            {
                url = video.Url;
            }

            MediaPlayer mediaPlayer = placeholder.AddComponent<MediaPlayer>();
            mediaPlayer.PlatformOptionsIOS.useYpCbCr420Textures = false;
            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, url, true);

            // Queued whether or not the end is reported, so VideoClipReady switches the surface to
            // the clip once the player is ready.
            shouldListenVC.Add(meshContent.name);
            if (notifyIsDonePlaying)
            {
                mediaPlayer.Events.AddListener(OnVideoEvent);
            }

            mediaPlayer.Events.AddListener(delegate
            {
                VideoClipReady(mediaPlayer, meshContent, video);
            });

            // Uses the last value from MutePlayers, so a clip opened while muted starts silent.
            mediaPlayer.Control.MuteAudio(muted);


            mediaPlayer.Control.SetLooping(false);

            // Tracked so later mute and pause events reach this player; StopVideoClip removes it
            // again.
            _mediaPlayers.Add(mediaPlayer);

            if (paused)
            {
                mediaPlayer.m_AutoStart = false;
            }

            ApplyToMaterial mat = placeholder.AddComponent<ApplyToMaterial>();

            mat.Player = mediaPlayer;
            mat.Material = SharedMaterials.Instance.GetMaterial("videoClips", video.Id);

            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            // The counter rises on every Set call, reused or not, so each must be matched by one
            // StopVideoClip.
            visualsAndHolograms += 1;

            canFullScreen = true;


        }
        else
        {

            // The two waits give one frame each before the surface is aimed and before its
            // material is switched.
            yield return null;

            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            yield return null;

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("videoClips", video.Id);
            meshContent.SetActive(true);

            visualsAndHolograms += 1;
            canFullScreen = true;

        }

        // Runs for new and reused clips alike, so each Set call records one play.
        VMCurrentUser.Instance.VideoPlayed( video.Id );

        yield return null;

    }

    /// <summary>
    /// On the clip's first ready event, puts the clip material on the surface and, if the player
    /// has a full-screen display and another player is bound, makes this player its source with the
    /// visuals material and a vertical scale of rotation.
    /// </summary>
    public void VideoClipReady(MediaPlayer mediaPlayer, GameObject meshContent, Video video)
    {
        // Acts only once per clip: the name is queued in shouldListenVC when the clip is created,
        // and removed here, so later ready events for the same surface skip the full-screen hookup.
        if ((mediaPlayer == null || meshContent == null) || (mediaPlayer.m_EventFired_ReadyToPlay == false || shouldListenVC.Contains(meshContent.name) == false))
            return;

        shouldListenVC.Remove(meshContent.name);

        meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("videoClips", video.Id);


        // The full-screen display lives on the player object's PlayerController; _screen being
        // null means there is no display to bind.
        PlayerController pc = WorldGenerator.Instance.Player.GetComponent<PlayerController>();

        if (pc._screen != null && mediaPlayer != _fullScreenMP)
        {
            _fullScreenMP = mediaPlayer;

            _fullScreenMaterial = SharedMaterials.Instance.visualsMaterial;

            pc._screen.GetComponent<DisplayUGUI>().material = _fullScreenMaterial;
            pc._screen.GetComponent<DisplayUGUI>().CurrentMediaPlayer = _fullScreenMP;
            // With rotation at its default -1 this gives a scale of (1, -1, 1).
            pc._screen.transform.localScale = new Vector3( 1, rotation, 1 );
        }

        meshContent.SetActive(true);

        mediaPlayer.Events.RemoveListener(delegate
        {
            VideoClipReady(mediaPlayer, meshContent, video);
        });
    }

    /// <summary>
    /// Same lifecycle as SetVideoClip for green-screen videos, using the "greenScreen" material and
    /// group. It always opens video.Url and never asks for a stream link, and it shows the surface
    /// with the loading material before the player is configured.
    /// </summary>
    public IEnumerator SetGreenScreen(Video video, GameObject meshContent, bool notifyIsDonePlaying = false, bool aim = false)
    {

        if (string.IsNullOrEmpty(video.ThumbnailUrl))
        {
            yield break;
        }

        if (!createdGreenScreen.Contains(video.Id))
        {
            createdGreenScreen.Add(video.Id);

            GameObject placeholder = new GameObject();
            placeholder.transform.parent = greenScreenGroup;
            placeholder.name = video.Id;

            placeholder.AddComponent<MeshRenderer>();
            placeholder.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("greenScreen", video.Id);

            meshContent.GetComponent<Renderer>().sharedMaterial = loadingMaterial;

            MediaPlayer mediaPlayer = placeholder.AddComponent<MediaPlayer>();
            mediaPlayer.PlatformOptionsIOS.useYpCbCr420Textures = false;
            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, video.Url, true);

            // Queued so GreenScreenReady acts on the first ready event for this surface, whether
            // or not the end is reported.
            shouldListenGS.Add(meshContent.name);
            if (notifyIsDonePlaying)
            {
                mediaPlayer.Events.AddListener(OnVideoEvent);
            }

            meshContent.SetActive( true );

            mediaPlayer.Events.AddListener(delegate
            {
                GreenScreenReady(mediaPlayer, meshContent, video);
            });

            mediaPlayer.Control.MuteAudio(muted);


            mediaPlayer.Control.SetLooping(false);

            _mediaPlayers.Add(mediaPlayer);

            if (paused)
            {
                // As for clips, auto-start is turned off while presentation is paused, so the
                // player stays still once ready until PausePlayers(false) plays it.
                mediaPlayer.m_AutoStart = false;
            }


            ApplyToMaterial mat = placeholder.AddComponent<ApplyToMaterial>();

            mat.Player = mediaPlayer;
            mat.Material = SharedMaterials.Instance.GetMaterial("greenScreen", video.Id);


            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                Debug.Log( "Aim is active, let's follow this guy");
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            // Counted the same way as clips, so each call must be matched by a StopGreenScreen.
            visualsAndHolograms += 1;
            canFullScreen = true;
        }
        else
        {

            yield return null;

            if (aim == true && !RotationConstraint.Instance.itemsToLookAt.Contains(meshContent.transform))
            {
                RotationConstraint.Instance.itemsToLookAt.Add( meshContent.transform );
            }

            yield return null;

            meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("greenScreen", video.Id);

            Debug.Log( "Turning on " + meshContent.name );

            meshContent.SetActive(true);

            visualsAndHolograms += 1;
            canFullScreen = true;
        }

        VMCurrentUser.Instance.VideoPlayed( video.Id );

        yield return null;
    }

    /// <summary>
    /// Binds the full-screen display like VideoClipReady but with the holograms material and the
    /// opposite vertical scale.
    /// </summary>
    public void GreenScreenReady(MediaPlayer mediaPlayer, GameObject meshContent, Video video)
    {
        // Same one-shot rule as the video clip path, keyed on the surface name in shouldListenGS.
        if ((mediaPlayer == null || meshContent == null) || (mediaPlayer.m_EventFired_ReadyToPlay == false || shouldListenGS.Contains(meshContent.name) == false))
            return;

        shouldListenGS.Remove(meshContent.name);

        meshContent.GetComponent<Renderer>().sharedMaterial = SharedMaterials.Instance.GetMaterial("greenScreen", video.Id);

        PlayerController pc = WorldGenerator.Instance.Player.GetComponent<PlayerController>();

        if (pc._screen != null && mediaPlayer != _fullScreenMP)
        {

            _fullScreenMP = mediaPlayer;

            _fullScreenMaterial = SharedMaterials.Instance.hologramsMaterial;

            pc._screen.GetComponent<DisplayUGUI>().material = _fullScreenMaterial;
            pc._screen.GetComponent<DisplayUGUI>().CurrentMediaPlayer = _fullScreenMP;
            // Negated relative to clips: with rotation at -1 the scale is (1, 1, 1).
            pc._screen.transform.localScale = new Vector3( 1, rotation * -1, 1 );
        }

        meshContent.SetActive(true);

        mediaPlayer.Events.RemoveListener(delegate
        {
            GreenScreenReady(mediaPlayer, meshContent, video);
        });
    }

    #endregion

    #region AVPro Media Players
    /// <summary>
    /// Looks up an HLS playback URL for a video id from the video host's API and hands it to
    /// OnData, or "" on a network failure or when the field is missing or empty. With an empty id
    /// it ends without calling OnData, so callers must set their own default first.
    /// </summary>
    public IEnumerator GetStreamLink(string vimeoId, System.Action<string> OnData )
    {
        if (string.IsNullOrEmpty(vimeoId))
        {
            yield break;
        }

        string m3u8Link = "https://api.vimeo.com/me/videos/" + vimeoId + "/m3u8_playback";



        using (UnityWebRequest webRequest = UnityWebRequest.Get(m3u8Link))
        {

            // The bearer key comes from remote configuration; RemoteConfigController.Instance must
            // already hold it before this runs.
            webRequest.SetRequestHeader("Authorization", "Bearer " + RemoteConfigController.Instance.VimeoKey);


            yield return webRequest.SendWebRequest();

            // Only network-level failures take this branch; an HTTP error response goes on to the
            // JSON parse below.
            if (webRequest.isNetworkError)
            {
                OnData.Invoke("");

            }
            else
            {

                // The body is read as a flat map of strings, and only the "m3u8_playback_url"
                // entry is used.
                Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(webRequest.downloadHandler.text);

                if (data.ContainsKey("m3u8_playback_url") && !string.IsNullOrEmpty(data["m3u8_playback_url"]) && OnData != null)
                {
                    OnData.Invoke(data["m3u8_playback_url"]);
                }
                else
                {
                    OnData.Invoke("");
                }

            }

        }

        // Adds one more step before the coroutine ends; the caller's yield on StartCoroutine
        // resumes only after it.
        yield return vimeoId;
    }
    #endregion

    #region Exit PM
    /// <summary>
    /// Destroys the thumbnail placeholder for an id, shared by all thumbnail kinds, and forgets the
    /// id so a later Set builds it again. It does not touch surfaces that used its material. Assets
    /// no longer referenced are then unloaded on every call, even when the id was unknown.
    /// </summary>
    public void StopThumbnail(string id)
    {
        if (createdThumbnails.Contains(id))
        {
            if (thumbnailsGroup != null)
            {
                Transform t = thumbnailsGroup.transform.Find(id);

                // Relies on the placeholder still being a child named after the id, as the Set
                // methods create it.
                Destroy(t.gameObject.GetComponent<SDWebImage>());
                Destroy(t.gameObject);
                Destroy(t);

                createdThumbnails.Remove(id);

            }
        }

        // Resources.UnloadUnusedAssets frees textures and materials that no object references any
        // more, such as those of the destroyed loader.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Destroys the image placeholder when the id is known and hides the surface. An unknown id
    /// only hides a non-null surface, and an empty URL returns before anything changes.
    /// </summary>
    public void StopImage( Image image, GameObject meshContent)
    {
        if (string.IsNullOrEmpty(image.Url))
        {
            return;
        }

        if (createdImages.Contains(image.Id) && imagesGroup != null)
        {
            Transform t = imagesGroup.transform.Find(image.Id);

            Destroy(t.gameObject.GetComponent<ApplyToMaterial>());
            Destroy(t.gameObject.GetComponent<MediaPlayer>());
            Destroy(t.gameObject);
            Destroy(t);
            createdImages.Remove(image.Id);

            meshContent.SetActive(false);
        }
        else
        {
            if (meshContent != null)
            {
                meshContent.SetActive(false);
            }
        }


        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Clears the player's listeners before destroying it so VisualReady and OnVideoEvent are not
    /// called for the removed player.
    /// </summary>
    public void StopVisual( Video video, GameObject meshContent)
    {
        if (string.IsNullOrEmpty(video.Url))
        {
            return;
        }

        if (createdVisuals.Contains(video.Id) && visualsGroup != null)
        {
            Transform t = visualsGroup.transform.Find(video.Id);

            Destroy(t.gameObject.GetComponent<ApplyToMaterial>());
            t.gameObject.GetComponent<MediaPlayer>().Events.RemoveAllListeners();
            Destroy(t.gameObject.GetComponent<MediaPlayer>());
            Destroy(t.gameObject);
            Destroy(t);
            createdVisuals.Remove(video.Id);

            meshContent.SetActive(false);
        }
        else
        {
            if (meshContent != null)
            {
                meshContent.SetActive(false);
            }
        }


        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Destroys the clip's placeholder and player, drops it from _mediaPlayers and hides the
    /// surface. It lowers visualsAndHolograms and clears canFullScreen even if other clips are
    /// still playing.
    /// </summary>
    public void StopVideoClip(Video video, GameObject meshContent)
    {
        if (string.IsNullOrEmpty(video.Url))
        {
            return;
        }

        if (createdVideoClips.Contains(video.Id) && videoClipsGroup != null)
        {
            Transform t = videoClipsGroup.transform.Find(video.Id);

            Destroy(t.gameObject.GetComponent<ApplyToMaterial>());

            // Removed before the component is destroyed so the mute and pause handlers no longer
            // reach it.
            _mediaPlayers.Remove(t.gameObject.GetComponent<MediaPlayer>());

            t.gameObject.GetComponent<MediaPlayer>().Events.RemoveAllListeners();
            Destroy(t.gameObject.GetComponent<MediaPlayer>());
            Destroy(t.gameObject);
            Destroy(t);
            createdVideoClips.Remove(video.Id);

            meshContent.SetActive(false);

            visualsAndHolograms -= 1;
            canFullScreen = false;
        }
        else
        {
            // With no placeholder, the counter still drops when a surface is given, so one Stop
            // balances one reused Set.
            if (meshContent != null)
            {
                meshContent.SetActive(false);
                visualsAndHolograms -= 1;
                canFullScreen = false;
            }
        }

        if (meshContent != null)
        {
            meshContent.SetActive(false);
        }

        // Example: a Stop with no earlier Set takes the counter from 0 to -1, and this resets it
        // to 0.
        if (visualsAndHolograms < 0)
        {
            visualsAndHolograms = 0;
        }

        Resources.UnloadUnusedAssets();

    }

    /// <summary>
    /// Mirror of StopVideoClip for green-screen videos, with the same counter, full-screen flag and
    /// clamp rules.
    /// </summary>
    public void StopGreenScreen(Video video, GameObject meshContent)
    {
        if (string.IsNullOrEmpty(video.Url))
        {
            return;
        }

        if (createdGreenScreen.Contains(video.Id) && greenScreenGroup != null)
        {
            Transform t = greenScreenGroup.transform.Find(video.Id);

            Destroy(t.gameObject.GetComponent<ApplyToMaterial>());
            _mediaPlayers.Remove(t.gameObject.GetComponent<MediaPlayer>());

            t.gameObject.GetComponent<MediaPlayer>().Events.RemoveAllListeners();
            Destroy(t.gameObject.GetComponent<MediaPlayer>());
            Destroy(t.gameObject);
            Destroy(t);
            createdGreenScreen.Remove(video.Id);

            meshContent.SetActive(false);

            visualsAndHolograms -= 1;
            canFullScreen = false;
        }
        else
        {
            if (meshContent != null)
            {
                meshContent.SetActive(false);
                visualsAndHolograms -= 1;
                canFullScreen = false;
            }
        }

        if (meshContent != null)
        {
            meshContent.SetActive(false);
        }

        if (visualsAndHolograms < 0)
        {
            visualsAndHolograms = 0;
        }


        Resources.UnloadUnusedAssets();

    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Listener added only when a Set method is called with notifyIsDonePlaying. Of all player
    /// events it forwards just FinishedPlaying, passing the placeholder name, which equals the
    /// video id.
    /// </summary>
    public void OnVideoEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
    {
        switch (eventType)
        {

            case MediaPlayerEvent.EventType.FinishedPlaying:
                OnFinishedPlaying?.Invoke(mediaPlayer.gameObject.name);
                break;
        }
    }
    #endregion
}
