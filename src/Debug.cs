/*
 * The game's own Debug: a global class that shadows the engine's Debug in every script, forwards the
 * calls the scripts make to UnityEngine.Debug, and hooks exceptions that nothing caught so they end
 * up in the log.
 */
using System;
using UnityEngine;

public static class Debug
{
	public static ILogger unityLogger { get { return UnityEngine.Debug.unityLogger; } }

	public static void Log(object message)
	{
		UnityEngine.Debug.Log(message);
	}

	public static void Log(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.Log(message, context);
	}

	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message);
	}

	public static void LogWarning(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.LogWarning(message, context);
	}

	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void LogError(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.LogError(message, context);
	}

	// The int is a log channel some callers pass (always 0); the engine log has no channels.
	public static void LogError(object message, int channel)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
	{
		UnityEngine.Debug.DrawRay(start, dir, color, duration);
	}

	static bool _exceptionHandlingSet;

	/// <summary>
	/// Called once by Loader.Awake: exceptions no handler caught, on any thread, are written to the
	/// error log.
	/// </summary>
	public static void SetupExceptionHandling()
	{
		if (_exceptionHandlingSet) return;
		_exceptionHandlingSet = true;
		AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
		{
			Exception exception = args.ExceptionObject as Exception;
			if (exception != null) UnityEngine.Debug.LogException(exception);
			else UnityEngine.Debug.LogError("Unhandled exception: " + args.ExceptionObject);
		};
	}
}
