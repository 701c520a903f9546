// The solver server stand-in (the real solver is not to be had here). It does not solve: for a
// POSTed phrase it answers success (0x0100) with a record whose problem text and single step are
// the received phrase as text; an empty body gets an input error (0x0301).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace FXFront.Solver
{
	public class SolverServer : IDisposable
	{
		public static readonly string defaultProductInfo =
			Path.Combine(AppContext.BaseDirectory, "../../../../../001_android/Resources/ProductInfo.json");

		readonly HttpListener listener = new HttpListener();
		public string prefix { get; }

		SolverServer(int port)
		{
			prefix = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(prefix);
			listener.Start();
			Task.Run(serve);
		}

		/** Starts the server at the port of info.solver_url (free) in the given ProductInfo.json text. */
		public static SolverServer start(string productInfoJson)
		{
			var url = (string)JObject.Parse(productInfoJson)["info"]["solver_url"]["free"];
			return new SolverServer(new Uri(url).Port);
		}

		public static byte[] response(string phrase)
		{
			var w = new FormatWriter().raw(new byte[] { 0xA3, 0x0B, 0xCC, 0x76 });
			if (phrase.Trim().Length == 0) return w.u16(0x0301).bytes();
			var problem = w.problemText(0x1400, new FormatWriter.Part[0], w.paragraph(w.inlineText(phrase)));
			return w.u16(0x0100).write(w.solution(problem, new System.Collections.Generic.List<FormatWriter.Part> { w.paragraph(w.inlineText(phrase)) }, null)).bytes();
		}

		async Task serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				string phrase;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) phrase = reader.ReadToEnd();
				var body = response(phrase);
				context.Response.ContentType = "application/octet-stream";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		public void Dispose() { listener.Stop(); listener.Close(); }
	}
}
