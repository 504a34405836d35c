using UnityEngine;

namespace EvdaVo
{
    /// <summary>
    /// Placeholder component that areas and stages refer to for their tracks.
    /// </summary>
    public class TracksController : MonoBehaviour
    {
    }
}
