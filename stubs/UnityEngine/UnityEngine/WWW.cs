// Stand-in for Unity's UnityEngine.WWW: real HTTP through HttpClient, run in the background from
// the constructor (a GET, or a POST of a WWWForm). A coroutine that yields it waits until isDone.
// A file:// address (a file of this machine) is read at once, and done from the next frame on.
// Only addresses on this machine are reached (localhost, loopback, this machine's name and
// addresses); any other host fails at once, as a refused connection does. A failed request
// (malformed URL, refused connection, HTTP error status) ends with isDone true and error set; for
// an HTTP error status the body is still kept in text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient sClient = new HttpClient();

		readonly CancellationTokenSource mCancel = new CancellationTokenSource();
		// Written by the background task before mIsDone is set, read by the game after it.
		byte[] mBytes = new byte[0];
		Encoding mEncoding = Encoding.UTF8;
		string mError;
		string mText;
		volatile float mProgress;
		volatile bool mIsDone;
		int mDoneFrame;

		public WWW(string url)
		{
			Start(url, null, null);
		}

		public WWW(string url, WWWForm form)
		{
			if (form == null)
			{
				Start(url, null, null);
			}
			else
			{
				Start(url, form.data, form.headers);
			}
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public bool isDone
		{
			get { return mIsDone && Time.frameCount >= mDoneFrame; }
		}

		/// <summary>
		/// How much of the response has arrived, 0 to 1; it stays 0 while the server has not said
		/// how long the response is, and is 1 once done.
		/// </summary>
		public float progress
		{
			get { return isDone ? 1f : mProgress; }
		}

		/// <summary>
		/// Null while running and after a success; the reason after a failure.
		/// </summary>
		public string error
		{
			get { return isDone ? mError : null; }
		}

		/// <summary>
		/// The response body as text, in the charset the server named (UTF-8 otherwise); empty
		/// until done.
		/// </summary>
		public string text
		{
			get
			{
				if (!isDone)
				{
					return string.Empty;
				}
				if (mText == null)
				{
					using (StreamReader reader = new StreamReader(new MemoryStream(mBytes), mEncoding, true))
					{
						mText = reader.ReadToEnd();
					}
				}
				return mText;
			}
		}

		/// <summary>
		/// The response body as it came; empty until done.
		/// </summary>
		public byte[] bytes
		{
			get { return isDone ? mBytes : new byte[0]; }
		}

		/// <summary>
		/// A new blank texture for the image in the response each time (images are not decoded):
		/// of the size a PNG's header gives, else 8 by 8.
		/// </summary>
		public Texture2D texture
		{
			get
			{
				byte[] b = bytes;
				bool png = b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
				int width = png ? (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19] : 8;
				int height = png ? (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23] : 8;
				return new Texture2D(width, height);
			}
		}

		/// <summary>
		/// Stops a request that is still running; it then ends with an "aborted" error.
		/// </summary>
		public void Dispose()
		{
			if (!mIsDone)
			{
				mCancel.Cancel();
			}
		}

		/// <summary>
		/// Encodes text for a URL query: UTF-8, reserved characters as %XX, spaces as '+'.
		/// </summary>
		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		void Start(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
			{
				mDoneFrame = Time.frameCount + 1;
				try
				{
					Finish(File.ReadAllBytes(uri.LocalPath), null);
				}
				catch (Exception e)
				{
					Finish(null, e.Message);
				}
				return;
			}
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				Finish(null, "Malformed URL: " + url);
				return;
			}
			if (!IsOnThisMachine(uri))
			{
				Finish(null, "Cannot connect to destination host: " + uri.Host + " is not on this machine");
				return;
			}

			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
					{
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
			}
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			byte[] body = null;
			string error = null;
			try
			{
				using (request)
				using (HttpResponseMessage response = await sClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, mCancel.Token).ConfigureAwait(false))
				{
					string charset = response.Content.Headers.ContentType != null ? response.Content.Headers.ContentType.CharSet : null;
					if (!string.IsNullOrEmpty(charset))
					{
						try
						{
							mEncoding = Encoding.GetEncoding(charset.Trim('"'));
						}
						catch (ArgumentException)
						{
						}
					}
					body = await ReadBody(response).ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (OperationCanceledException)
			{
				error = mCancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			Finish(body, error);
		}

		async Task<byte[]> ReadBody(HttpResponseMessage response)
		{
			long? length = response.Content.Headers.ContentLength;
			using (Stream stream = await response.Content.ReadAsStreamAsync(mCancel.Token).ConfigureAwait(false))
			using (MemoryStream memory = new MemoryStream())
			{
				byte[] chunk = new byte[16384];
				int read;
				while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, mCancel.Token).ConfigureAwait(false)) > 0)
				{
					memory.Write(chunk, 0, read);
					if (length.HasValue && length.Value > 0)
					{
						mProgress = Math.Min(1f, (float)memory.Length / length.Value);
					}
				}
				return memory.ToArray();
			}
		}

		void Finish(byte[] body, string error)
		{
			mBytes = body ?? new byte[0];
			mError = error;
			mIsDone = true;
		}

		static bool IsOnThisMachine(Uri uri)
		{
			if (uri.IsLoopback)
			{
				return true;
			}
			string host = uri.DnsSafeHost;
			if (string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
				|| string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			IPAddress address;
			if (!IPAddress.TryParse(host, out address))
			{
				return false;
			}
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
				{
					if (unicast.Address.Equals(address))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
