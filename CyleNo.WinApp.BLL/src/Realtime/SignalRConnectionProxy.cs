using System;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNet.SignalR.Client;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Realtime
{
    /// <summary>
    /// One connection to the server's notification hub. The server methods Subscribe(channel) and
    /// Unsubscribe(channel) join and leave a channel; the server calls notify(channel, payload) on
    /// the client for every change.
    /// </summary>
    public class SignalRConnectionProxy
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SignalRConnectionProxy));

        private const string HubName = "NotificationHub";

        private const string SubscribeMethod = "Subscribe";

        private const string UnsubscribeMethod = "Unsubscribe";

        private const string NotifyCallback = "notify";

        private readonly HubConnection _connection;

        private readonly IHubProxy _hub;

        /// <summary>
        /// The endpoint is the full hub URL; the token goes in a Bearer header. onClosed runs when
        /// the connection ends and the client gives up reconnecting.
        /// </summary>
        public SignalRConnectionProxy(string endpoint, string token, Action onClosed)
        {
            _connection = new HubConnection(endpoint, false);
            _connection.Headers.Add("Authorization", "Bearer " + token);
            _connection.Closed += onClosed;
            _hub = _connection.CreateHubProxy(HubName);
        }

        /// <summary>
        /// onStarted runs once connected; a failed start is only logged.
        /// </summary>
        public void Start(Action onStarted)
        {
            _connection.Start().ContinueWith(t => Then(t, onStarted));
        }

        /// <summary>
        /// onSubscribed runs once the server has joined the channel; a failure is only logged.
        /// </summary>
        public void Subscribe(string channel, Action onSubscribed)
        {
            _hub.Invoke(SubscribeMethod, channel).ContinueWith(t => Then(t, onSubscribed));
        }

        public void AddOnNotificationHandler(Action<string, object> onNotification)
        {
            _hub.On(NotifyCallback, onNotification);
        }

        /// <summary>
        /// Does nothing once the connection is down, since the server has then dropped it anyway.
        /// </summary>
        public void Unsubscribe(string channel)
        {
            if (_connection.State == ConnectionState.Connected)
            {
                _hub.Invoke(UnsubscribeMethod, channel).ContinueWith(t => Then(t, () => { }));
            }
        }

        private static void Then(Task task, Action next)
        {
            if (task.IsFaulted)
            {
                _logger.ZPError(task.Exception.GetBaseException());
            }
            else if (!task.IsCanceled)
            {
                next();
            }
        }
    }
}
