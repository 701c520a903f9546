/*
 * Sends a text message to a server URL by HTTP POST and reports the outcome to the monitor on the
 * main thread. One HttpClient is held per request. request starts a post only when none is
 * pending, and cancel or completion disposes and clears the client.
 */
using System;
using Xamarin.Forms;

namespace FXFront
{
	using FXCore;
	using static FXCore.Network;
	using Device = Xamarin.Forms.Device;
	using System.Net.Http;
	using System.Text;

	public class ServerAccessor : Server.Accessor
	{
		HttpClient client;

		public ServerAccessor(AccessorMonitor monitor) : base(monitor)
		{
		}

		public override bool request(Url url, string message)
		{
			if (client == null)
			{
		        postRequest(url, message);
				return true;
			}
			Assert.DebugFalse();
			return false;
		}

		public override void cancel()
		{
			if (client != null)
			{
				client.CancelPendingRequests();
				client.Dispose();
				client = null;
			}
		}

		public async void postRequest(Url url, string message)
		{
			HttpClient current = new HttpClient();
			// Keeping the new client in the field lets cancel reach it, and lets the catch block
			// tell whether this request is still the current one.
			client = current;
		    var body = new StringContent(message, Encoding.UTF8, "text/plain");
			try
			{
				HttpResponseMessage rmessage = await client.PostAsync(url.url, body);
				if (rmessage.IsSuccessStatusCode)
				{
					byte[] data = await rmessage.Content.ReadAsByteArrayAsync();
					this.onConnectionFinished(data);
				}
				else
				{
					this.onConnectionFailed();
				}
			}
			catch(Exception e)
			{
				Console.WriteLine("\nException Caught!");
				Console.WriteLine("Message :{0} ", e.Message);
				// When cancel has cleared or replaced the client, this request exits quietly and
				// the monitor gets no failure notice.
				if (client != current)
				{
					return;
				}
				this.onConnectionFailed();
			}
		}

		void onConnectionFailed()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (client != null)
				{
					client.Dispose();
					client = null;
				}
				else
				{
					Assert.DebugFalse();
				}
				this.monitor.notifyConnectionFailed(this, Response.errorAny);
			});
		}

		void onConnectionFinished(byte[] data)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (client != null)
				{
					client.Dispose();
					client = null;
				}
				else
				{
					Assert.DebugFalse();
				}
				this.monitor.notifyConnectionFinished(this, Response.done, data);
			});
		}
	}
}
