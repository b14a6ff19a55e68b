/*
 * An HttpClient whose SendAsync, GetAsync and PostAsync overloads first run an optional
 * connectivity check and then forward to the base class. Constructors that take a TgHttpHandler
 * also copy its BaseUrl into BaseAddress.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.Network
{
	public class TgHttpClient : HttpClient
	{
		private readonly IConnectivityCheck _connectivityCheck;

		public TgHttpClient()
		{
		}

		public TgHttpClient(IConnectivityCheck connectivityCheck)
		{
			_connectivityCheck = connectivityCheck;
		}

		public TgHttpClient(TgHttpHandler handler)
			: base(handler)
		{
			BaseAddress = handler.BaseUrl;
		}

		public TgHttpClient(TgHttpHandler handler, IConnectivityCheck connectivityCheck)
			: this(handler)
		{
			_connectivityCheck = connectivityCheck;
		}

		public TgHttpClient(TgHttpHandler handler, bool disposeHandler, IConnectivityCheck connectivityCheck)
			: base(handler, disposeHandler)
		{
			_connectivityCheck = connectivityCheck;
			BaseAddress = handler.BaseUrl;
		}

		/// <summary>
		/// These hide rather than override the base methods, so the check runs only when the call
		/// is made through a TgHttpClient reference; when no check was given it is simply skipped.
		/// </summary>
		public new Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
		{
			_connectivityCheck?.CheckInternetConnection();
			return base.SendAsync(request);
		}

		public new Task<HttpResponseMessage> GetAsync(string requestUri)
		{
			_connectivityCheck?.CheckInternetConnection();
			return base.GetAsync(requestUri);
		}

		public new Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
		{
			_connectivityCheck?.CheckInternetConnection();
			return base.PostAsync(requestUri, content);
		}
	}
}
