// Stand-in for Unity's WWW: a GET request through HttpClient, or to an in-process service registered for its address;
// a coroutine that yields it waits until it is done.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		private static readonly HttpClient client = new HttpClient();
		private readonly Task<string> request;
		private readonly int frame = Time.frameCount;

		// In-process services by address: a URL that starts with a key is answered by its handler.
		public static readonly Dictionary<string, Func<string, string>> services = new Dictionary<string, Func<string, string>>();

		public WWW(string url) {
			foreach (var service in services)
				if (url.StartsWith(service.Key)) { request = Task.FromResult(service.Value(url)); return; }
			request = client.GetStringAsync(url);
		}

		public bool isDone {
			get { return request.IsCompleted; }
		}

		public string text {
			get { return request.IsCompletedSuccessfully ? request.Result : ""; }
		}

		public string error {
			get {
				if (request.IsFaulted)
					return request.Exception.InnerException.Message;
				return request.IsCanceled ? "Request timed out" : null;
			}
		}

		public static string EscapeURL(string s) {
			return WebUtility.UrlEncode(s);
		}

		// As on a network, a coroutine that yields the request resumes on a later frame at the earliest.
		public override bool keepWaiting {
			get { return !isDone || Time.frameCount == frame; }
		}
	}
}
