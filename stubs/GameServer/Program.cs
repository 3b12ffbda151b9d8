// The game server stand-in as a console program: listens on 127.0.0.1, port GAME_SERVER_PORT (default 5080).
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        static void Main()
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out var p) ? p : 5080;
            Server.Start(port);
            Console.WriteLine("[server] listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
