// Stand-in for the Crosstales bad-word filter (Crosstales.BWF): replaces whole words of the short list in
// BadWords.cs (any letter case) with as many '*' as they have letters.
using System.Text.RegularExpressions;
using Crosstales.BWF.Model;

namespace Crosstales.BWF.Model
{
	[System.Flags]
	public enum ManagerMask { None = 0, BadWord = 1, Domain = 2, Capitals = 4, Punctuation = 8, All = 15 }
}

namespace Crosstales.BWF
{
	public static class BWFManager
	{
		static readonly Regex badWords = new Regex(@"\b(" + string.Join("|", BadWords.Words) + @")\b",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		public static string ReplaceAll(string text, ManagerMask mask = ManagerMask.All, params string[] sources)
		{
			if (string.IsNullOrEmpty(text) || (mask & ManagerMask.BadWord) == 0) return text;
			return badWords.Replace(text, m => new string('*', m.Length));
		}
	}
}
