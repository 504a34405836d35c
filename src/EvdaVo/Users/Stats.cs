/*
 * Fills a statistics panel with how much of the loaded content the current user has seen and how
 * long they have played. SetStats recomputes everything and is wired to user setup, user update,
 * data readiness and menu changes in Start, then unhooked in OnDestroy. It counts the keys in the
 * user's visited and seen collections against the record counts held by DataController.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvdaVo.Database;
using EvdaVo.Menu;

namespace EvdaVo.Users
{
    public class Stats : MonoBehaviour
    {
        [SerializeField] private Image _progressBar;
        [SerializeField] private TMP_Text _progress;
        [SerializeField] private TMP_Text _visitedFestivals;
        [SerializeField] private TMP_Text _visitedEvents;
        [SerializeField] private TMP_Text _videosPlayed;
        [SerializeField] private TMP_Text _imagesSeen;
        [SerializeField] private TMP_Text _knownAreas;
        [SerializeField] private TMP_Text _playedTime;

        /// <summary>
        /// Cached copy of the current user, refreshed on every SetStats call.
        /// </summary>
        private VMUser _vmUser;

        private void Start()
        {
            VMCurrentUser.OnUserSetup += SetStats;
            VMCurrentUser.OnUserUpdate += SetStats;
            DataController.OnDataReady += SetStats;
            MenuManager.OnMenuChange += SetStats;
        }

        private void OnDestroy()
        {
            VMCurrentUser.OnUserSetup -= SetStats;
            VMCurrentUser.OnUserUpdate -= SetStats;
            DataController.OnDataReady -= SetStats;
            MenuManager.OnMenuChange -= SetStats;
        }

        private void SetStats()
        {
            // Both data and user are needed because the counts below read from each; an early
            // event does nothing and a later one fills the panel.
            if(!DataController.Instance.isDataReady || VMCurrentUser.Instance.vmUser == null)
                return;

            if (_progressBar == null || _visitedFestivals == null || _visitedEvents == null || _videosPlayed == null ||
                _imagesSeen == null || _knownAreas == null || _playedTime == null) return;

            _vmUser = VMCurrentUser.Instance.vmUser;

            var videosSeen = 0;
            var imagesSeen = 0;
            var areasSeen = 0;
            var festivalsSeen = 0;
            var eventsSeen = 0;

            // A null collection counts as zero seen.
            if (_vmUser.VideosPlayed != null)
                videosSeen = _vmUser.VideosPlayed.Keys.Count;
            if(_vmUser.ImagesSeen != null)
                imagesSeen = _vmUser.ImagesSeen.Keys.Count;
            if(_vmUser.VisitedAreas != null)
                areasSeen = _vmUser.VisitedAreas.Keys.Count;
            if(_vmUser.VisitedFestivals != null)
                festivalsSeen = _vmUser.VisitedFestivals.Keys.Count;
            if(_vmUser.VisitedEvents != null)
                eventsSeen = _vmUser.VisitedEvents.Keys.Count;

            // Example: 5430 seconds is 1 h 30 min 30 s, shown as 01:30 hrs.
            var time = System.TimeSpan.FromSeconds(_vmUser.SecondsPlayed);
            // Whole hours, days included, so 25 hours played shows as 25:00.
            var timeHours = ((int)time.TotalHours).ToString("00") + time.ToString(@"\:mm");

            _visitedFestivals.text = festivalsSeen  + " / " + DataController.Instance.festivals.Records.Count;
            _visitedEvents.text = eventsSeen + " / " + DataController.Instance.events.Records.Count;
            _videosPlayed.text = videosSeen + " / " + DataController.Instance.videos.Records.Count;
            _imagesSeen.text = imagesSeen + " / " + DataController.Instance.images.Records.Count;
            _knownAreas.text = areasSeen + " / " + DataController.Instance.areas.Records.Count;
            _playedTime.text = timeHours + " hrs";

            // Progress is one pooled ratio over all five kinds. Example: 7 items seen out of 20
            // records in total gives 35 %. If all five lists are empty the decimal division
            // throws.
            var totalBehaviours = (decimal)(DataController.Instance.videos.Records.Count + DataController.Instance.images.Records.Count + DataController.Instance.areas.Records.Count
                                     + DataController.Instance.festivals.Records.Count + DataController.Instance.events.Records.Count);
            var totalSeenBehaviours = (decimal)(videosSeen + imagesSeen + areasSeen + festivalsSeen + eventsSeen);
            var totalPercentageBehaviours = totalSeenBehaviours / totalBehaviours * 100;
            _progress.text = decimal.Round(totalPercentageBehaviours, 2) + " %";
            // The bar takes the same value as a 0 to 1 fraction.
            _progressBar.fillAmount = float.Parse((totalPercentageBehaviours / 100).ToString());
        }
    }
}
