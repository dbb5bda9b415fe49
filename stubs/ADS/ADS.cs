// Stand-in for the desktop server, Connector/ADS.exe, which can't be had here:
// it serves no desktop, and only runs until it is stopped.
using System.Threading;

class ADS
{
    static void Main()
    {
        Thread.Sleep(Timeout.Infinite);
    }
}
