// Stand-in for Unity's WWW: a GET request through HttpClient; a coroutine that yields it waits until it is done.
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		private static readonly HttpClient client = new HttpClient();
		private readonly Task<string> request;

		public WWW(string url) {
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

		public override bool keepWaiting {
			get { return !isDone; }
		}
	}
}
