/*
 * The billing store a store plug-in talks to, and the store id written into purchase receipts
 * (the server reads it as a number).
 */
public enum BillingStore
{
	NONE,
	GOOGLE,
	BAZAAR
}

public enum IAPStore
{
	NONE = 0,
	GPP = 1
}
