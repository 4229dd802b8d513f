/*
 * Chooses a sound event by the current I2 Localization language code and posts it once, at this
 * object's position, on Start. Awake copies the inspector list into a code-to-event dictionary. If
 * the current code is missing or has no event name, en-US is tried, and if that is empty too
 * nothing plays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using Locale = I2.Loc.LocalizationManager;
using Melbetix.Unity.Audio;

namespace Melbetix.SuperLucky.Audio
{
	public class SoundEventLanguagePicker : MonoBehaviour
	{
		[Serializable]
		public struct LanguageToEventMap
		{
			[HideInInspector] public string LanguageName;
			[HideInInspector] public string LanguageCode;
			public string EventName;

			public LanguageToEventMap(string inName, string inCode)
			{
				LanguageName = inName;
				LanguageCode = inCode;
				EventName = null;
			}
		}
		/// <summary>
		/// Codes are preset and hidden in the inspector, and only EventName is edited. It starts
		/// null, so a language plays nothing of its own until filled in.
		/// </summary>
		[SerializeField]
		private List<LanguageToEventMap> _languageToEventList = new List<LanguageToEventMap> {
			new LanguageToEventMap("English", "en-US"),
			new LanguageToEventMap("Spanish (Mexico)", "es-MX"),
			new LanguageToEventMap("Spanish (Castilian)", "es-ES"),
			new LanguageToEventMap("French (France)", "fr-FR"),
			new LanguageToEventMap("German", "de"),
			new LanguageToEventMap("Italian (Italy)", "it-IT"),
			new LanguageToEventMap("Portuguese (Brazil)", "pt-BR"),
			new LanguageToEventMap("Russian", "ru"),
			new LanguageToEventMap("Finnish", "fi"),
			new LanguageToEventMap("Swedish (Sweden)", "sv-SE"),
			new LanguageToEventMap("Norwegian", "nb"),
			new LanguageToEventMap("Danish", "da"),
			new LanguageToEventMap("Dutch", "nl"),
			new LanguageToEventMap("Portuguese (Portugal)", "pt-PT"),
			new LanguageToEventMap("Greek", "el"),
			new LanguageToEventMap("Turkish", "tr"),
			new LanguageToEventMap("Czech", "cs"),
			new LanguageToEventMap("Hungarian", "hu")
		};

		private Dictionary<string, string> _lookupTable = new Dictionary<string, string>();

		private void Awake()
		{
			InitializeAll();
		}

		private void InitializeAll()
		{
			_lookupTable.Clear();
			//==assume language code is unique
			int numLanguages = _languageToEventList.Count;
			for(int i = 0; i < numLanguages; i++) {
				// Dictionary.Add throws on a repeated language code, so each code must appear once
				// in the list.
				_lookupTable.Add(_languageToEventList[i].LanguageCode, _languageToEventList[i].EventName);
			}
		}

		private void Start()
		{
			//fetch the usable event name for the current language
			string eventName;
			// Matching is an exact string comparison, so any current code not in the list goes to
			// the English fallback.
			bool found = _lookupTable.TryGetValue(Locale.CurrentLanguageCode, out eventName);
			if(!found || string.IsNullOrEmpty(eventName)) {
				//try to get English instead, otherwise don't play anything
				if(!_lookupTable.TryGetValue("en-US", out eventName) || string.IsNullOrEmpty(eventName)) {
					return;
				}
			}

			MelbetixAudio.PostEventAt(eventName, gameObject.transform.position);
		}
	}
}
