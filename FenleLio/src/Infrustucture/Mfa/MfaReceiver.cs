/*
 * Waits, with a timeout, for a code pushed to one user over the SignalR Hub, and reports how the
 * wait ended. StartAsync opens the hub, registers the user and asks IUserService to send a code.
 * It then blocks until the timeout, the code's arrival or Cancel ends the wait. The first status
 * set on the shared completion source is the one returned.
 */
using Application.User;
using System;
using System.Threading;
using System.Threading.Tasks;
using FenleLio.WindowsConnector.Infrastructure.SignalR;

namespace Infrustucture.Mfa
{
    public class MfaReceiver
    {
        private readonly IUserService _userService;
        /// <summary>
        /// These hold the latest StartAsync call's state so that Cancel can reach it; before any
        /// call they are null and Cancel does nothing.
        /// </summary>
        private TaskCompletionSource<Status> _requestMfaCompletionSrc;
        private CancellationTokenSource _authCodeReceivingCancellation;

        public MfaReceiver(IUserService userService)
        {
            _userService = userService;
        }

        public enum Status
        {
            Completed,
            Timeout,
            Canceled
        }

        public async Task<Status> StartAsync(Guid userId, Action<string> onReceived, TimeSpan timeout)
        {
            if(onReceived == null)
            {
                throw new ArgumentNullException(nameof(onReceived));
            }

            return await Task.Run(async () =>
            {
                _requestMfaCompletionSrc = new TaskCompletionSource<Status>();
                _authCodeReceivingCancellation = new CancellationTokenSource(timeout);
                var handle = new ManualResetEventSlim(false);
                Hub hub = null;
                try
                {
                    hub = await Hub.CreateRceiveMfaAsync();
                    hub.OnApproveSignIn += (code) => 
                    {
                        // Completed is set before the token is canceled, so the
                        // OperationCanceledException that follows cannot replace it with Timeout.
                        _requestMfaCompletionSrc.TrySetResult(Status.Completed);
                        _authCodeReceivingCancellation.Cancel();
                        onReceived(code); 
                    };
                    await hub.RegisterClient(userId);
                    await _userService.RequestMfaCodeAsync(userId);

                    // Nothing ever signals the handle, so this returns only by throwing once the
                    // token is canceled.
                    handle.Wait(_authCodeReceivingCancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    // TrySetResult keeps an earlier result; for example, after Cancel the wait
                    // throws here, but Canceled is still returned.
                    _requestMfaCompletionSrc.TrySetResult(Status.Timeout);
                }
                catch (Exception ex)
                {
                    _authCodeReceivingCancellation.Cancel();
                    // Awaiting the task below rethrows this exception to the caller.
                    _requestMfaCompletionSrc.TrySetException(ex);
                }
                finally
                {
                    _authCodeReceivingCancellation?.Dispose();
                    _authCodeReceivingCancellation = null;
                    hub?.Dispose();
                }
                return await _requestMfaCompletionSrc.Task;
            });
        }

        public void Cancel()
        {
            _requestMfaCompletionSrc?.TrySetResult(Status.Canceled);
            _authCodeReceivingCancellation?.Cancel();
        }
    }
}
