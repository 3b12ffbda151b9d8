/*
 * Fills every slot of an array with one value (FogOfWar clears its pixels with it).
 */
public static class ArrayExtensions
{
	public static void Memset<T>(this T[] array, T value)
	{
		for (int i = 0; i < array.Length; i++)
			array[i] = value;
	}
}
