// Stand-in for the I2 Localization plug-in (I2.Loc): the game's term tables are absent, so a term reads as
// its key; the current language is held (a fixed list of the game's language names and codes) and changeable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace I2.Loc
{
	public static class ScriptLocalization
	{
		public static string Get(string Term, bool FixForRTL = true) { return LocalizationManager.GetTranslation(Term, FixForRTL); }
	}

	public static partial class LocalizationManager
	{
		// Language name (as the settings flags name them) -> language code.
		static readonly string[,] Languages = {
			{ "ENG", "en" }, { "FR", "fr" }, { "ITA", "it" }, { "GER", "de" }, { "DUTCH", "nl" }, { "TURKISH", "tr" },
			{ "POR (BR)", "pt-BR" }, { "POR", "pt" }, { "RUS", "ru" }, { "POL", "pl" }, { "KOR", "ko" },
			{ "CHI (SIMP)", "zh-CN" }, { "CHI (TRAD)", "zh-TW" }, { "JAP", "ja" }, { "ARABIC", "ar" }, { "PERSIAN", "fa" },
			{ "SPANISH", "es" } };

		// Translations that a caller or test may add: term -> text in the current language.
		public static readonly Dictionary<string, string> Terms = new Dictionary<string, string>();

		static string _language = "ENG";

		public static string CurrentLanguage
		{
			get { return _language; }
			set { _language = value; }
		}

		public static string CurrentLanguageCode
		{
			get
			{
				for (int k = 0; k < Languages.GetLength(0); k++)
					if (Languages[k, 0] == _language) return Languages[k, 1];
				return "en";
			}
		}

		public static bool IsRight2Left { get { var c = CurrentLanguageCode; return c == "ar" || c == "fa"; } }

		// A language name or code -> the supported language's name, or "" when none matches.
		public static string GetSupportedLanguage(string language)
		{
			for (int k = 0; k < Languages.GetLength(0); k++)
				if (string.Equals(Languages[k, 0], language, StringComparison.OrdinalIgnoreCase) ||
					string.Equals(Languages[k, 1], language, StringComparison.OrdinalIgnoreCase)) return Languages[k, 0];
			return string.Empty;
		}

		public static string GetTranslation(string Term, bool FixForRTL = true)
		{
			string text;
			if (Term == null || !Terms.TryGetValue(Term, out text)) return Term;
			return FixForRTL && IsRight2Left ? ApplyRTLfix(text) : text;
		}

		public static bool HasArabicGlyphs(string text)
		{
			return text != null && text.Any(c => (c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') ||
				(c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'));
		}

		// Right-to-left text is shown by reversing it line by line (no glyph shaping here).
		public static string ApplyRTLfix(string text) { return HasArabicGlyphs(text) ? ReverseText(text) : text; }

		public static string ReverseText(string text)
		{
			if (string.IsNullOrEmpty(text)) return text;
			return string.Join("\n", text.Split('\n').Select(l => { var a = l.ToCharArray(); Array.Reverse(a); return new string(a); }));
		}

		// A player-typed name: shown right-to-left only when the language is.
		public static string TreatAsName(string name) { return IsRight2Left ? ApplyRTLfix(name) : name; }
	}
}
