/*
 * Wraps a SignalR hub connection. SetupProxy builds it for a URL and must run before any other
 * member, StartConnection retries until it connects, and Send and On push or register named hub
 * methods. When the connection closes with an error, it reconnects through the same retry loop.
 */
using System;
using System.Threading.Tasks;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MessageQueue.SignalR {
	public class HubClient<LoggerCategoryName> : IHubClient, IDisposable {

		private readonly ILogger<LoggerCategoryName> _logger;

		private string url;
		private HubConnection connection;

		/// <param name="logger">Logger for info about what this is doing</param>
		public HubClient(ILogger<LoggerCategoryName> logger) {

			_logger = logger;
			url = null;
		}
		public void SetupProxy(string url){
			this.url = url;
			connection = new HubConnectionBuilder()
				.AddJsonProtocol(opt => opt.PayloadSerializerOptions.PropertyNamingPolicy = null)
				.WithUrl(url)
				.Build();
			connection.Closed += Reconnect;
		}

		/// <summary>
		/// Sends only while connected; otherwise the call is logged and dropped, neither queued nor
		/// thrown.
		/// </summary>
		public async Task Send<T>(string method, T data) {
			if (connection.State == HubConnectionState.Connected){
				await connection.SendAsync(method, data);
			}else{
				_logger?.LogWarning(method + " not sent because Hub is disconnected");
			}
		}

		public void On(string method, Action<byte[]> action){
			connection.On(method, action);
		}
		public void On<T>(string method, Action<T> handler){
			connection.On(method, handler);
		}
		/// <summary>
		/// Retries every 5 seconds with no limit, and Thread.Sleep blocks the thread running this
		/// method between attempts.
		/// </summary>
		public async Task StartConnection(){
			while (true){
				try{
					await connection.StartAsync();
					break;
				}catch (Exception){
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
				}
			}
		}

		public bool IsDisconnected(){
			return connection.State == HubConnectionState.Disconnected;
		}
		public void Dispose()
		{
			// Blocks until the asynchronous dispose finishes.
			connection.DisposeAsync().AsTask().Wait();
		}

		/// <summary>
		/// A null error means the connection was closed on purpose, so no reconnect is attempted.
		/// </summary>
		private async Task Reconnect(Exception error){
			if(error == null)
				return;
			_logger?.LogWarning("Reconnecting to hub: " + url + " - " + error.Message);
			await StartConnection();
		}
	}
}
