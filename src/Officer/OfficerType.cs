/*
 * The officers a player can lead with. NONE (0) means no officer; the numbers travel as ints in
 * match state and are stored in scenes, the names go to and come from the server.
 */
namespace Officer
{
	public enum OfficerType
	{
		NONE = 0,
		JACK_MAVERICK = 1,
		TINCAN = 2,
		KRUGER = 3
	}
}
