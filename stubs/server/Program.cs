// Stand-in for the app's server: command line entry.
//   TelvonexServer.exe [--port N (4018)] [--http-port N (8080)] [--data DIR (./server-data)]
//   TelvonexServer.exe --desktop USER PASSWORD DIR [PORT]: the stand-in desktop agent (DesktopAgent.cs)
using System;
using System.Threading;

namespace Brinora.Telvonex.Stubs.Server {
	static class Program {
		static int Main(string[] args) {
			if (args.Length > 0 && args[0] == "--desktop") return DesktopAgent.Run(args);
			int port = 4018, httpPort = 8080;
			string data = "server-data";
			for (int i = 0; i < args.Length; i += 2) {
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (value == null ? "" : args[i]) {
					case "--port": port = int.Parse(value); break;
					case "--http-port": httpPort = int.Parse(value); break;
					case "--data": data = value; break;
					default: Console.Error.WriteLine("Usage: TelvonexServer.exe [--port N] [--http-port N] [--data DIR]"); return 2;
				}
			}
			TelvonexServer server = new TelvonexServer(port, httpPort, data);
			server.Start();
			Console.WriteLine("Listening on 127.0.0.1: tcp " + server.TcpPort + ", http " + server.HttpPort + ", data " + data);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
