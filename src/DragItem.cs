/// <summary>
/// A drag handler that carries a string identifier in MyID.
/// </summary>
public class DragItem : DragHandler
{
	public string MyID;
}
