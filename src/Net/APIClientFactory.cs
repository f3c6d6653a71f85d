/*
 * Caches one APIClient per base URL string, so repeated ResetUrl calls reuse the same HttpClient.
 * Keys match exactly, so URLs that differ only in case or trailing slash get separate clients.
 * Dispose disposes every cached client and empties the map, after which GetInstance builds fresh
 * ones.
 */
using System.Collections.Generic;

namespace bralafen.Net
{
	internal class APIClientFactory
	{
		private static readonly Dictionary<string, APIClient> ClientMap = new Dictionary<string, APIClient>();

		private APIClientFactory() {}

		public static APIClient GetInstance(string baseUrl)
		{
			Logs.D.WriteLine($"APIClientFactory#GetInstance(baseUrl={baseUrl})");
			if (!ClientMap.ContainsKey(baseUrl))
			{
				Logs.D.WriteLine("Instance creation");
				var client = new APIClient(baseUrl);
				ClientMap.Add(baseUrl, client);
				return client;
			}

			return ClientMap[baseUrl];
		}

		public static void Dispose()
		{
			Logs.D.WriteLine($"APIClientFactory#Dispose() > Count={ClientMap.Count}");
			foreach (APIClient client in ClientMap.Values)
			{
				client?.Dispose();
			}
			ClientMap.Clear();
		}
    }
}
