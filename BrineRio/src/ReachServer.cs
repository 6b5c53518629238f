/*
 * Tells the console whether the replication server answers on its port before the console pushes
 * files to it or takes the shared lock. The probe itself is the library's TCPSync.ServerIsReachable,
 * the one the replication client uses, so both sides judge "reachable" the same way.
 */

public static class ReachServer
{
    /// <summary>
    /// True when a TCP connection to ip:port can be opened; false otherwise.
    /// </summary>
    public static bool ServerIsReachable(string ip, int port)
    {
        return TCPSync.ServerIsReachable(ip, port);
    }
}
