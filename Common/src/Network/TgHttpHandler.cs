/*
 * A cookie-keeping handler that turns certain responses into session expiry. Each response passes
 * through SendAsync, where a 401, a 502, or a 200 whose Content-Type is not JSON marks the session
 * expired. It then expires the cookies for the base URL, raises SessionExpired and throws
 * SessionExpiredException. Any other response clears the expired flag and is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Exceptions;

namespace Common.Network
{
	public class TgHttpHandler : HttpClientHandler, ISessionManager
	{
		public event EventHandler SessionExpired;
		public bool IsCurrentSessionExpired { get; private set; }
		public Uri BaseUrl { get; }

		public TgHttpHandler(string baseUrl)
		{
			BaseUrl = new Uri(baseUrl);

			AllowAutoRedirect = true;
			UseCookies = true;
			CookieContainer = new CookieContainer();
		}

		/// <summary>
		/// Only cookies the container holds for BaseUrl are listed.
		/// </summary>
		public List<Cookie> GetCookies()
		{
			return CookieContainer.GetCookies(BaseUrl).Cast<Cookie>().ToList();
		}

		public void ExpireSession()
		{
			ClearCookies();
			IsCurrentSessionExpired = true;
			SessionExpired?.Invoke(this, EventArgs.Empty);
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
		{
			var response = await base.SendAsync(request, cancellationToken);
			if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.OK && CheckForInvalidContent(response) || response.StatusCode == HttpStatusCode.BadGateway)
			{
				// The response is never returned and is released; the caller gets
				// SessionExpiredException instead.
				response.StatusCode = HttpStatusCode.Unauthorized;
				response.Dispose();
				IsCurrentSessionExpired = true;
				ExpireSession();
				throw new SessionExpiredException();
			}

			// Any accepted response resets the flag, so one good reply after an expiry marks the
			// session live again.
			IsCurrentSessionExpired = false;
			return response;
		}

		private void ClearCookies()
		{
			GetCookies().ForEach(cookie => cookie.Expired = true);
		}

		private static bool CheckForInvalidContent(HttpResponseMessage response)
		{
			// Content-Type is a content header; a response without it does not trigger expiry.
			return response.Content.Headers.TryGetValues("Content-Type", out var contentHeader) && !contentHeader.Any(str => str.StartsWith("application/json"));
		}
	}
}
