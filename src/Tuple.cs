/*
 * A pair of values read as First and Second. Being global, it is the Tuple every script sees.
 */
public class Tuple<T1, T2>
{
	public T1 First { get; private set; }
	public T2 Second { get; private set; }

	public Tuple(T1 first, T2 second)
	{
		First = first;
		Second = second;
	}
}
