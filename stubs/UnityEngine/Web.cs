// Stand-in for the Unity engine's legacy WWW and WWWForm (real HTTP GET and form POST, and file
// reads) and WaitForSeconds. A coroutine that yields a WWW resumes once the request is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		internal float until;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly Task<(byte[] body, string error)> request;

		public string url { get; private set; }

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			request = Fetch(url, form);
		}

		static async Task<(byte[], string)> Fetch(string url, WWWForm form)
		{
			try
			{
				if (url.StartsWith("jar:file://"))
				{
					// An Android APK's assets are the build's StreamingAssets.
					int bang = url.IndexOf("!/assets/", StringComparison.Ordinal);
					// The part before "!/assets/" is read as a folder holding StreamingAssets, not
					// opened as an APK archive as on Android. A URL without that marker makes
					// Substring throw, which ends as an error result.
					string apk = url.Substring("jar:file://".Length, bang - "jar:file://".Length);
					return (File.ReadAllBytes(Path.Combine(apk, "StreamingAssets", url.Substring(bang + "!/assets/".Length))), null);
				}
				if (url.StartsWith("file://")) return (File.ReadAllBytes(new Uri(url).LocalPath), null);
				HttpResponseMessage response = form == null
					? await client.GetAsync(url).ConfigureAwait(false)
					: await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
				byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode) return (body, (int)response.StatusCode + " " + response.ReasonPhrase);
				return (body, null);
			}
			catch (Exception e)
			{
				return (new byte[0], e.InnerException?.Message ?? e.Message);
			}
		}

		internal void WaitDone() { request.Wait(); }
		public bool isDone { get { return request.IsCompleted; } }
		public string error { get { WaitDone(); return request.Result.error; } }
		public byte[] bytes { get { WaitDone(); return request.Result.body; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public void Dispose() { }

		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}
}
