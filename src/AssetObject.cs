/*
 * A downloadable asset bundle, named by id.
 */
public class AssetObject
{
	public string Id;
}
