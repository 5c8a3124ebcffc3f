/*
 * Events go only to the Unity log, as the event name followed by its parameters read as name=value
 * pairs.
 */
using System.Text;
using UnityEngine;

// The game's analytics events: each is logged with its parameters (name, value pairs).
public class Analytics {
	public enum AnalyticsLevel {
		Minimal,
		Full,
	}

	public static void track(string eventName, params object[] parameters) {
		var sb = new StringBuilder("[analytics] ").Append(eventName);
		// Reads two at a time, so an odd trailing parameter has no value and is dropped: ("a", 1,
		// "b") logs only a=1.
		for (int i = 0; i + 1 < parameters.Length; i += 2) {
			sb.Append(' ').Append(parameters[i]).Append('=').Append(parameters[i + 1]);
		}
		Debug.Log(sb.ToString());
	}

	/// <summary>
	/// The level is ignored and the event is logged with no parameters.
	/// </summary>
	public static void track(string eventName, AnalyticsLevel level) {
		track(eventName);
	}

	public static void trackRevenue(string productId, decimal price, string currency, decimal nominalPrice) {
		track("Revenue", "Product", productId, "Price", price, "Currency", currency, "Nominal", nominalPrice);
	}

	public static void setUserProperty(string name, object value) {
		Debug.Log("[analytics] user " + name + "=" + value);
	}
}
