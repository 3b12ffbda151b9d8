/*
 * Anything that belongs to a team in a battle: 0 or 1, or -1 for nobody's.
 */
public interface ITeam
{
	int team { get; }
}
