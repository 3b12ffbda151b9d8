/*
 * Anything that fires a weapon in a battle: its ShootAI aims, Shoot plays the shot.
 */
public interface IWeapon
{
	Weapon _weapon { get; }

	ShootAI shootAI { get; }

	void Shoot();
}
