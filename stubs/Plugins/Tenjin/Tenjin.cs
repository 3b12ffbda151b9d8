// Stand-in for the Tenjin install-attribution SDK (the global Tenjin class): connects nowhere, sends nothing.
public class Tenjin
{
	static Tenjin instance;
	public static Tenjin getInstance(string apiKey) { return instance ?? (instance = new Tenjin()); }

	public void Connect() { }
	public void SendEvent(string eventName) { }
	public void SendEvent(string eventName, string eventValue) { }
	public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature) { }
}
