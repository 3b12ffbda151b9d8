/*
 * What it takes to bring a card to a level: copies of the card and gold. One row of a rarity's
 * upgrade table.
 */
public class UpgradeData
{
	public int Level;
	public int AmountRequired;
	public int GoldCost;

	public UpgradeData(JSONObject json)
	{
		Level = json.GetInt("level", 0);
		AmountRequired = json.GetInt("amount", 0);
		GoldCost = json.GetInt("gold", 0);
	}
}
