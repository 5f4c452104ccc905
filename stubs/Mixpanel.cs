// A small stand-in for Mixpanel, the analytics service, which can't be had here. It records each
// event with its properties in Events, adds the seconds since StartTimedEvent to a timed event as
// "duration", and writes each event to the console.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class Mixpanel {
	public static readonly List<(string Name, Dictionary<string, object> Properties)> Events = new List<(string, Dictionary<string, object>)>();
	private static readonly Dictionary<string, float> s_TimedEvents = new Dictionary<string, float>();

	public static void Track(string eventName, Dictionary<string, object> properties = null) {
		properties = properties ?? new Dictionary<string, object>();
		float start;
		if (s_TimedEvents.TryGetValue(eventName, out start)) {
			s_TimedEvents.Remove(eventName);
			properties["duration"] = Time.realtimeSinceStartup - start;
		}
		Events.Add((eventName, properties));
		Console.WriteLine("Mixpanel: " + eventName + " " + JsonConvert.SerializeObject(properties));
	}

	public static void StartTimedEvent(string eventName) {
		s_TimedEvents[eventName] = Time.realtimeSinceStartup;
	}
}
