/*
 * Sets a title and description from LanguageManager lookups of the given ids and fills both
 * buttons' normal and highlighted labels; no clicks are wired here.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EvdaVo.Buttons
{

	public class CustomButton : MonoBehaviour
	{
		[SerializeField] private TMP_Text Title;
        [SerializeField] private TMP_Text Description;
        [SerializeField] private TMP_Text Btn1Normal;
        [SerializeField] private TMP_Text Btn1HL;
        [SerializeField] private TMP_Text Btn2Normal;
        [SerializeField] private TMP_Text Btn2HL;

		public void Setup(string idTitle, string idDescription, string
            btn1, string btn2)
		{
			Title.text = LanguageManager.Instance.GetName(idTitle);
            Description.text = LanguageManager.Instance.GetDescription(idDescription);

            // These labels are fixed literals, not LanguageManager lookups, so they stay the same
            // whatever the current language.
            Btn1Normal.text = "Eventos";
            Btn1HL.text = "Eventos";
            Btn2Normal.text = "Visitar";
            Btn2HL.text = "Visitar";
		}

        
    }
}
