/*
 * Modal widget: Setup writes the title and description texts, and CloseModal destroys the whole
 * GameObject, so a closed modal is not reused.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using ControlFreak2;
using CFDebug = ControlFreak2.CFDebug;

namespace EvdaVo.Widgets
{
    public class CustomModal : MonoBehaviour
    {
        [SerializeField]
        TMP_Text _title;
        [SerializeField]
        TMP_Text _description;

        public void Setup (string title, string description)
        {
            _title.text = title;
            _description.text = description;
        }

        public void CloseModal ()
        {
            Destroy(gameObject);
        }
    }
}
