/*
 * Holds scene references: a stage group object, a tracks controller and the current track.
 */
using UnityEngine;
using EvdaVo.Models;

namespace EvdaVo.Stages
{
    public class StagesController: MonoBehaviour
    {
        [SerializeField] public GameObject _stagesGroup;
        public TracksController _tracksController;
        public Track currentTrack;
    }
}
