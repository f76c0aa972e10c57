// Stand-in for the Plugin.Fingerprint package: the device stand-in's sensor is available and a request
// waits for the device's `answer OK` (authenticated) or `cancel`. Only the members the app calls.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using StandIns;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability
    {
        Available
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        Canceled,
        NotAvailable
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new DeviceFingerprint();
    }

    internal class DeviceFingerprint : IFingerprint
    {
        /// <summary>
        /// Always true here, unlike the real plugin, which checks the sensor.
        /// </summary>
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(true);

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(FingerprintAvailability.Available);

        /// <summary>
        /// The token is ignored here, while the real plugin cancels the request with it.
        /// </summary>
        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            var answer = await DeviceSeam.Ask("fingerprint", authRequestConfig.Title + " " + authRequestConfig.Reason, null, "OK");
            return new FingerprintAuthenticationResult
            {
                Status = answer == "OK" ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Canceled
            };
        }
    }
}
