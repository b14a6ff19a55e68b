/*
 * Rapid-request rejection that also tells the caller how long to wait before the next request.
 */
namespace Common.Exceptions
{
    public sealed class RapidRequestException : RapidClicksNotAcceptableException
    {
        public RapidRequestException(string message, int durationToNextAllowedRequest) : base(message)
        {
            DurationToNextAllowedRequest = durationToNextAllowedRequest;
        }

        /// <summary>
        /// Stored exactly as passed; the constructor does not check it.
        /// </summary>
        public int DurationToNextAllowedRequest { get; }
    }
}
