// Stand-in for UnityEngine.WWW: a real HTTP GET, done when the object is made, so a coroutine that
// yields it resumes with text, error or texture. WWW_HOST (scheme://host:port) sends every request
// there instead, keeping the path and query; relative URLs are resolved against it.
using System;
using System.Net.Http;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		public static string Host { get; set; } = Env.Text("WWW_HOST", null);

		public readonly string url;
		public readonly string error;
		public readonly byte[] bytes;
		public readonly string text;
		public bool isDone { get { return true; } }

		public WWW(string url)
		{
			this.url = url;
			try
			{
				Uri target = Resolve(url);
				Console.WriteLine("[WWW] GET " + target);
				using (HttpResponseMessage response = client.GetAsync(target).GetAwaiter().GetResult())
				{
					bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					text = System.Text.Encoding.UTF8.GetString(bytes);
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
				bytes = new byte[0];
				text = string.Empty;
			}
		}

		static Uri Resolve(string url)
		{
			Uri absolute;
			bool isAbsolute = Uri.TryCreate(url, UriKind.Absolute, out absolute) && (absolute.Scheme == "http" || absolute.Scheme == "https");
			if (string.IsNullOrEmpty(Host))
			{
				if (!isAbsolute)
					throw new InvalidOperationException("relative URL with no WWW_HOST: " + url);
				return absolute;
			}
			Uri host = new Uri(Host);
			if (isAbsolute)
				return new Uri(host, absolute.PathAndQuery);
			// "../php/x.php" from the page's folder: resolved against the host's root.
			return new Uri(new Uri(host, "/game/"), url);
		}

		/// <summary>A blank texture when bytes came back.</summary>
		public Texture2D texture
		{
			get { return error == null && bytes.Length > 0 ? new Texture2D(1, 1) : null; }
		}

		public void Dispose()
		{
		}
	}
}
