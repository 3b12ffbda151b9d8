/*
 * StringBuilder.AppendNumber: appends an int, optionally with thousands separators and an explicit
 * plus sign, and returns the builder so calls chain.
 */
using System.Globalization;
using System.Text;

public static class StringBuilderExtensions
{
	public static StringBuilder AppendNumber(this StringBuilder sb, int value, bool groupThousands = false, bool showPlusSign = false)
	{
		if (showPlusSign && value > 0)
			sb.Append('+');
		return sb.Append(groupThousands ? value.ToString("N0", CultureInfo.InvariantCulture) : value.ToString(CultureInfo.InvariantCulture));
	}
}
