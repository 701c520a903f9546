// The solver stand-in's command line: `data DIR` writes the bundled data files; `serve` runs the
// solver stand-in on 127.0.0.1 at the port of info.solver_url in ProductInfo.json.
using System;
using System.IO;

namespace FXFront.Solver
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length >= 2 && args[0] == "data")
			{
				BundledData.write(args[1]);
				return 0;
			}
			if (args.Length >= 1 && args[0] == "serve")
			{
				string product = args.Length >= 3 && args[1] == "--product" ? args[2] : SolverServer.defaultProductInfo;
				using (var server = SolverServer.start(File.ReadAllText(product)))
				{
					Console.WriteLine("Solver stand-in listening on " + server.prefix);
					System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
				}
				return 0;
			}
			Console.Error.WriteLine("usage: Solver data DIR | Solver serve [--product ProductInfo.json]");
			return 2;
		}
	}
}
