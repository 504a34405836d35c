/*
 * Holds Inspector references to a scroll list, an item prefab and modal objects, but has no
 * behaviour of its own.
 */
using UnityEngine;
using EvdaVo.Models;

namespace EvdaVo.Lists
{
    public class FeaturedList : MonoBehaviour
    {
        [SerializeField] private GameObject scrollList;
        [SerializeField] private GameObject scrollItem;
        
        [SerializeField] private GameObject modalWindow;
        [SerializeField] private GameObject modalWindowsGroup;
    }
}
