using UnityEngine;


/// <summary>
/// Store plugin for Bazaar billing.
/// </summary>
public class BazaarStore : BaseStore{
	/// <summary>
	/// Adds no behaviour; every member is inherited from BaseStore as is.
	/// </summary>
	public BazaarStore(){

	}

}
