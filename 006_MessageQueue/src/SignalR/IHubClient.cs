/*
 * Contract for a SignalR hub client that connects by URL, sends typed data by method name, and
 * passes incoming calls to raw-byte or typed handlers.
 */
using System;
using System.Threading.Tasks;

namespace MessageQueue.SignalR
{
	public interface IHubClient
	{
		void SetupProxy(string url);

		Task Send<T>(string method, T data);

		Task StartConnection();

		bool IsDisconnected();

		void On(string method, Action<byte[]> action);

		void On<T>(string method, Action<T> handler);

	}
}
