/*
 * Wraps a SignalR client connection to AppSettings.BaseUrl and relays the string payload of one
 * server push as a .NET event. Each static factory builds an instance, creates a proxy for the
 * shared hub name, starts the connection and subscribes to one server method. An instance
 * therefore raises only the event that matches its factory. RegisterClient needs the proxy that a
 * factory sets, and Dispose closes the connection.
 */
using Application;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Threading.Tasks;

namespace FenleLio.WindowsConnector.Infrastructure.SignalR
{
    public class Hub : IDisposable
    {
        private const string SignalRHubName = "synchronizationHub";

        private readonly HubConnection _hubConnection;

        /// <summary>
        /// Set only by the Init methods, so it stays null until one of the factories has run.
        /// </summary>
        private IHubProxy _hubPoxy;

        public event Action<string> OnApproveSignIn;

        public event Action<string> MfaSetUp;

        private Hub()
        {
            _hubConnection = new HubConnection(AppSettings.BaseUrl);
        }


        public static async Task<Hub> CreateRceiveMfaAsync()
        {
            var hub = new Hub();
            await hub.InitOnApproveSignInAsync();
            return hub;
        }

        public static async Task<Hub> CreateSetUpMfaAsync()
        {
            var hub = new Hub();
            await hub.InitOnMfaSetUpAsync();
            return hub;
        }

        private async Task InitOnMfaSetUpAsync()
        {
            _hubPoxy = _hubConnection.CreateHubProxy(SignalRHubName);
            await _hubConnection.Start();
            _hubPoxy.On<string>("onMfaSetup", OnMfaSetUp);
        }

        public async Task RegisterClient(Guid userId)
        {
            await _hubPoxy.Invoke("registerClient", new object[] { userId.ToString() });
        }

        private async Task InitOnApproveSignInAsync()
        {
            _hubPoxy = _hubConnection.CreateHubProxy(SignalRHubName);
            await _hubConnection.Start();
            _hubPoxy.On<string>("onApproveSignIn", OnMfaCodeReceived);
        }

        /// <summary>
        /// If no subscriber is attached, the push is dropped without error.
        /// </summary>
        private void OnMfaCodeReceived(string mfa)
        {
            OnApproveSignIn?.Invoke(mfa);
        }

        private void OnMfaSetUp(string mfa)
        {
            MfaSetUp?.Invoke(mfa);
        }

        public void Dispose()
        {
            _hubConnection?.Dispose();
        }
    }
}
