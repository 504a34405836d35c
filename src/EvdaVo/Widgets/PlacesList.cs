using UnityEngine;
using EvdaVo.Components;
using EvdaVo.Database;
using EvdaVo.Models;
using ControlFreak2;
using Newtonsoft.Json;

namespace EvdaVo.Widgets
{
    /// <summary>
    /// Holds no behaviour; Start and Update are both empty.
    /// </summary>
    public class PlacesList : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
