// Stand-in for the Flurry analytics plugins: each event is printed with its parameters.
using System;
using System.Collections.Generic;

public class FlurryAgent
{
	public void onStartSession(string apiKey)
	{
		Console.WriteLine("[Flurry] session start");
	}

	public void onEndSession()
	{
		Console.WriteLine("[Flurry] session end");
	}

	public void logEvent(string eventId, Dictionary<string, string> parameters)
	{
		F84Flurry.LogEventWithParameters(eventId, parameters, false);
	}
}

public static class F84Flurry
{
	/// <summary>
	/// The timed flag is ignored here; in Flurry, a timed event runs until ended.
	/// </summary>
	public static void LogEventWithParameters(string eventId, Dictionary<string, string> parameters, bool timed)
	{
		List<string> pairs = new List<string>();
		foreach (KeyValuePair<string, string> p in parameters)
			pairs.Add(p.Key.TrimEnd(' ', ':') + "=" + p.Value);
		Console.WriteLine("[Flurry] " + eventId + " {" + string.Join("; ", pairs) + "}");
	}
}
