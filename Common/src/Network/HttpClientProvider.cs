/*
 * Wraps a TgHttpClient and configures it once, at construction: a one-minute timeout, a JSON
 * Accept header, the runtime platform string as User-Agent, and kept-alive connections.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using Common.Exceptions;

namespace Common.Network
{
	public class HttpClientProvider
	{
		public TgHttpClient Client { get; }
		public string RuntimePlatform { get; }

		public HttpClientProvider(TgHttpClient httpClient, string runtimePlatform)
		{
			Client = httpClient ?? throw new ArgumentNullException(nameof(httpClient));

			if (string.IsNullOrEmpty(runtimePlatform))
			{
				throw new NotSpecifiedPlatformException("Runtime platform must be specified");
			}

			RuntimePlatform = runtimePlatform;
			Configure();
		}

		private void Configure()
		{
			Client.Timeout = TimeSpan.FromMinutes(1);
			Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			Client.DefaultRequestHeaders.Add("User-Agent", RuntimePlatform);
			Client.DefaultRequestHeaders.ConnectionClose = false;
			// The lease is given in milliseconds, here 60000, so pooled connections to the base
			// address are replaced after a minute even though they stay alive.
			ServicePointManager.FindServicePoint(Client.BaseAddress).ConnectionLeaseTimeout = (int) TimeSpan.FromMinutes(1).TotalMilliseconds;
		}
	}
}
