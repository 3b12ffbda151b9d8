/// <summary>
/// Holds a PlayerCard and its own settable copy of the card's battle deck position.
/// </summary>
internal class Card
{
    private PlayerUnitsModule.PlayerCard _playerUnit;

    /// <summary>
    /// Stays -1 when the constructor gets a null unit.
    /// </summary>
    private int _battleDeckPosition = -1;

    internal Card(PlayerUnitsModule.PlayerCard unit)
    {
        if (unit != null)
        {
            _playerUnit = unit;
            // Copied once, so the setter never changes the PlayerCard's own position.
            _battleDeckPosition = _playerUnit.BattleDeckPosition;
        }
    }

    internal PlayerUnitsModule.PlayerCard PlayerUnit => _playerUnit;

    internal int BattleDeckPosition
    {
        get => _battleDeckPosition;
        set => _battleDeckPosition = value;
    }


    public static implicit operator bool(Card lhs)
    {
        // A null Card tests false, and ReferenceEquals skips the overloaded conversion.
        return !ReferenceEquals(lhs, null);
    }
}
