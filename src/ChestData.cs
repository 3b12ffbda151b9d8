/*
 * One chest of the chest menu: id, texts, and its price.
 */
public class ChestData
{
	public string Id = string.Empty;
	public string Name = string.Empty;
	public string ContentDescription = string.Empty;
	public int Cost;
	public InGameCurrency Currency = InGameCurrency.NONE;

	internal ChestData(JSONObject json)
	{
		Id = json.GetString("id", Id);
		Name = json.GetString("name", Name);
		ContentDescription = json.GetString("content_description", ContentDescription);
		Cost = json.GetInt("cost", 0);
		ToolKit.TryParseEnum(ref Currency, json.GetString("currency", string.Empty));
	}
}
