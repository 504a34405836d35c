/*
 * Keeps its GameObject alive across scene loads from Awake on.
 */
using UnityEngine;
using EvdaVo.Components;
using EvdaVo.Models;


public class DDOL : MonoBehaviour
{

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }


}
