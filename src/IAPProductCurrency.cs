/*
 * Holds a purchasable product's type, name, amount and real-world price, all fixed at construction
 * and exposed through read-only properties.
 */
using UnityEngine;

public class IAPProductCurrency
{
    string _type;
    string _name;
    int _amount;
    double _realworldPrice;

    /// <summary>
    /// When realWorldPrice is omitted, the price is stored as 0.
    /// </summary>
    public IAPProductCurrency(string type, string name, int amount, double realWorldPrice = 0)
    {
        _type = type;
        _name = name;
        _amount = amount;
        _realworldPrice = realWorldPrice;
    }

    public string GetProductType
    {
        get { return _type;}
    }
    public string GetProductName
    {
        get { return _name; }
    }
    public int GetProcutAmount
    {
        get { return _amount; }
    }

    public double GetProductRealWorldPrice
    {
        get { return _realworldPrice; }
    }
}
