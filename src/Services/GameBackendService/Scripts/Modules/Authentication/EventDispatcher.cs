/*
 * A static map from each event name to a multicast delegate; dispatching calls that name's
 * listeners in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Core.EventSystem
{
	public static class EventDispatcher
	{
		private static readonly Dictionary<string, Action<object>> listeners = new Dictionary<string, Action<object>>();

		public static void AddEventListener(string i_eventName, Action<object> i_listener)
		{
			Action<object> current;
			listeners.TryGetValue(i_eventName, out current);
			// For a new name, current is null, and null plus a listener gives that listener alone;
			// adding the same listener twice makes it run twice.
			listeners[i_eventName] = current + i_listener;
		}

		public static void DispatchEvent(string i_eventName, object i_data)
		{
			Action<object> listener;
			if (listeners.TryGetValue(i_eventName, out listener) && listener != null)
			{
				listener(i_data);
			}
		}
	}
}
