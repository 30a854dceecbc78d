// Stand-in for the GarnodorTools manager: the sign-in and connectivity events the services raise.
using System;

namespace GarnodorTools
{
    public static class GarnodorManager
    {
        public static event Action<string> authenticationSucceededEvent;
        public static event Action<bool> connectivityChangedEvent;

        internal static void raiseAuthenticationSucceeded(string userId)
        {
            if (authenticationSucceededEvent != null) authenticationSucceededEvent(userId);
        }

        internal static void raiseConnectivityChanged(bool isConnected)
        {
            if (connectivityChangedEvent != null) connectivityChangedEvent(isConnected);
        }
    }
}
