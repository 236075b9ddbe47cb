// Stand-in for I2 Localization's Localize component (not the library): shows its term's translation in
// the Text on its GameObject when enabled, when the term is set and when the language changes.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		[SerializeField]
		private string term;

		public string Term
		{
			get { return term; }
			set
			{
				term = value;
				OnLocalize();
			}
		}

		void OnEnable()
		{
			OnLocalize();
		}

		internal void OnLocalize()
		{
			string translation = LocalizationManager.GetTermTranslation(term);
			Text text = GetComponent<Text>();
			if (translation != null && text != null)
			{
				text.text = translation;
			}
		}
	}
}
