// Stand-in for GarnodorTools.Tools: stops the connectivity watch of the multiplayer server stand-in.
namespace GarnodorTools
{
    public static class Tools
    {
        public static void disableConnectionMonitor()
        {
            MultiplayerConnection.connectionMonitorEnabled = false;
        }
    }
}
