// Stand-in for the GarnodorTools analytics service: every call only logs one line.
using UnityEngine;

namespace GarnodorTools
{
    public static class Analytics
    {
        public static void LogScreen(string screenName)
        {
            Debug.Log("Analytics screen: " + screenName);
        }

        public static void LogEvent(string category, string action, string label)
        {
            Debug.Log("Analytics event: " + category + " / " + action + " / " + label);
        }
    }
}
