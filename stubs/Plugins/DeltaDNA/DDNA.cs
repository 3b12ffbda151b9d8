// Stand-in for the deltaDNA analytics SDK (namespace DeltaDNA): the SDK counts as started, events are recorded
// nowhere, engagements answer with an empty response (no offer), push registration does nothing.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
	public class Singleton<T> where T : class, new()
	{
		static T instance;
		public static T Instance { get { return instance ?? (instance = new T()); } }
	}

	public class DDNA : Singleton<DDNA>
	{
		public bool HasStarted { get { return true; } }
		public readonly AndroidNotifications AndroidNotifications = new AndroidNotifications();

		public void RecordEvent(GameEvent gameEvent) { }

		public void RequestEngagement(Engagement engagement, Action<Dictionary<string, object>> callback)
		{
			// The callback runs at once, inside this call, whereas the SDK calls it only after its
			// engagement request returns.
			if (callback != null) callback(new Dictionary<string, object>());
		}
	}

#pragma warning disable 67 // push events never fire: there is no push service
	public class AndroidNotifications
	{
		public event Action<string> OnDidRegisterForPushNotifications;
		public event Action<string> OnDidFailToRegisterForPushNotifications;
		public event Action<string> OnDidReceivePushNotification;
		public event Action<string> OnDidLaunchWithPushNotification;
		public void RegisterForPushNotifications(bool secondary = false) { }
		public void DidRegisterForPushNotifications(string registrationId) { }
	}
#pragma warning restore 67

	// Event parameters: kept as given (key -> value), as the SDK builds them before sending.
	public class Params
	{
		public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public Params AddParam(string key, object value) { Values[key] = value; return this; }
	}

	public class GameEvent
	{
		public readonly string Name;
		public readonly Params Parameters = new Params();
		public GameEvent(string name) { Name = name; }
		public GameEvent AddParam(string key, object value) { Parameters.AddParam(key, value); return this; }
	}

	public class Product
	{
		/// <summary>
		/// The arguments are dropped here, whereas the SDK's Product keeps them for the transaction
		/// event it is added to.
		/// </summary>
		public Product AddVirtualCurrency(string name, string type, int amount) { return this; }
		public Product AddItem(string name, string type, int amount) { return this; }
		public Product SetRealCurrency(string type, int amount) { return this; }
	}

	public class Engagement
	{
		public readonly string DecisionPoint;
		public Engagement(string decisionPoint) { DecisionPoint = decisionPoint; }
	}
}
