// The host's command line: `dotnet run --project stubs/Host [-- --data DIR]`, then one command a line:
// tap N, touch X Y, alert TEXT, back, wait MS, quit. The screen is printed after each.
using System;
using System.Globalization;
using System.IO;

namespace FXFront.Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string data = Path.Combine(Path.GetTempPath(), "fxfront-data");
			for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--data") data = args[i + 1];
			var screen = Console.Out;
			Console.SetOut(Console.Error); // the app's own log goes where logcat would be
			var phone = new Phone(data);
			screen.Write(phone.screen());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				string arg = words.Length > 1 ? words[1].Trim() : "";
				bool done = true;
				switch (words[0])
				{
					case "tap": done = int.TryParse(arg, out int n) && phone.tap(n); break;
					case "touch":
						var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
						done = xy.Length == 2 && phone.touch(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
						break;
					case "alert": done = phone.answerAlert(arg); break;
					case "back": done = phone.back(); break;
					case "wait": phone.wait(double.Parse(arg, CultureInfo.InvariantCulture)); break;
					case "quit": return 0;
					default: done = false; break;
				}
				if (!done) screen.WriteLine("(nothing to do for: " + line.Trim() + ")");
				screen.WriteLine("> " + line.Trim());
				screen.Write(phone.screen());
			}
			return 0;
		}
	}
}
