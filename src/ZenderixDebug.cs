/*
 * Static logging front end. With logEvents off, debug builds buffer lines that PrintLog writes out
 * together, and errors and warnings are dropped. With it on, lines go straight to the console,
 * including errors and warnings.
 */
using UnityEngine;

public class ZenderixDebug
{
    private static string log;

    private static bool logEvents = false;

    public static void PrintLog()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log(log);
        }
    }

    public static void Log(object line, Object obj = null)
    {
        if (logEvents)
        {
            Debug.Log(line, obj);
        }
        else if (Debug.isDebugBuild)
        {
            log += line + "\n";
        }
    }

    public static void LogError(object line, Object obj = null)
    {
        if (logEvents)
        {
            Debug.LogError(line, obj);
        }
    }

    public static void LogWarning(object line, Object obj = null)
    {
        if (logEvents)
        {
            Debug.LogWarning(line, obj);
        }
    }
}
