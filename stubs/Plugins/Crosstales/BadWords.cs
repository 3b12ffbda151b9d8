// The bad-word filter stand-in's word list (English; whole words, matched in any letter case).
namespace Crosstales.BWF
{
	static class BadWords
	{
		internal static readonly string[] Words = {
			"fuck", "fucks", "fucker", "fuckers", "fucking", "fucked", "motherfucker", "shit", "shits", "shitty",
			"bitch", "bitches", "bastard", "bastards", "asshole", "assholes", "cunt", "cunts", "dick", "dicks",
			"pussy", "whore", "whores", "slut", "sluts", "wanker", "twat", "cock", "cocks", "nigger", "niggers",
			"faggot", "faggots", "retard", "retards"
		};
	}
}
