// Stand-in for the UniClipboard plug-in (system clipboard): holds the copied text in memory.
public static class UniClipboard
{
	static string text = string.Empty;
	public static void SetText(string value) { text = value ?? string.Empty; }
	public static string GetText() { return text; }
}
