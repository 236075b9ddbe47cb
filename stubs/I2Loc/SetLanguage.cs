// Stand-in for I2 Localization's SetLanguage component (not the library): ApplyLanguage (a button's
// onClick) makes _Language the current language.
using UnityEngine;

namespace I2.Loc
{
	public class SetLanguage : MonoBehaviour
	{
		public string _Language;

		public void ApplyLanguage()
		{
			LocalizationManager.CurrentLanguage = _Language;
		}
	}
}
