// The servers stand-in as a console program: GateServer [httpPort] [tcpPort] [dataFolder]
using System;
using System.IO;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		int httpPort = args.Length > 0 ? int.Parse(args[0]) : 8650;
		int tcpPort = args.Length > 1 ? int.Parse(args[1]) : 4043;
		string dataPath = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "data");
		using (GateServer server = new GateServer(dataPath, httpPort, tcpPort))
		{
			server.Start();
			Console.WriteLine("GateServer: http://127.0.0.1:" + httpPort + "/ and tcp 127.0.0.1:" + tcpPort);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
