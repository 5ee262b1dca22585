// Stands in for UnityEngine.WWW: a real HTTP GET on a background task; hosts can be redirected by Engine.RedirectHost.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task task;
		byte[] data;
		string failure;

		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			UriBuilder target = new UriBuilder(url);
			string authority;
			if (Engine.redirects.TryGetValue(target.Host, out authority))
			{
				string[] parts = authority.Split(':');
				target.Host = parts[0];
				if (parts.Length > 1)
					target.Port = int.Parse(parts[1]);
			}
			task = Fetch(target.Uri);
		}

		async Task Fetch(Uri uri)
		{
			try
			{
				using (HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false))
				{
					data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return isDone ? failure : null; } }
		public byte[] bytes { get { return isDone && data != null ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return Resources.BlankTexture(bytes, "WWW"); } }
		public Texture2D textureNonReadable { get { return texture; } }

		/// <summary>
		/// Only drops the bytes here; the request keeps running and can fill them again, whereas
		/// Unity's Dispose stops the download.
		/// </summary>
		public void Dispose()
		{
			data = null;
		}
	}
}
