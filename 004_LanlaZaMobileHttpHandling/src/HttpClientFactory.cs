/*
 * Creates a new HttpClient whose timeout is the given number of seconds, 90 by default.
 */
using System;
using System.Net.Http;

namespace LanlaZa.Mobile.HttpHandling
{
	public static class HttpClientFactory
	{
		public static HttpClient CreateDefaultHttpClient(int timeoutSecs = 90)
		{
			return new HttpClient()
			       {
				       Timeout = TimeSpan.FromSeconds(timeoutSecs)
			       };
		}
	}
}
