using UnityEngine;

namespace EvdaVo.Widgets
{
    /// <summary>
    /// Holds no behaviour; Start and Update are both empty.
    /// </summary>
    public class ErrorDialog : MonoBehaviour
    {

        private void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
