// Device stand-in for Plugin.Maui.Biometric: this machine has no fingerprint or face sensor, so
// the service reports no hardware and answers every request with "not available".
namespace Plugin.Maui.Biometric;

public enum AuthenticationStatus
{
    Success,
    NotAvailable,
    NotEnrolled,
    Lockout,
    LockedOut,
    Failed,
    UserCanceled,
    UserFallback,
}

public class AuthenticationRequest
{
    public string? Title { get; set; }
    public string? Subtitle { get; set; }
    public string? Description { get; set; }
    public string? NegativeText { get; set; }
    public string? FallbackTitle { get; set; }
    public bool AllowPasswordAuthFallback { get; set; }
}

public class AuthenticationResponse
{
    public AuthenticationStatus Status { get; init; }
    public string? ErrorMessage { get; init; }
}

public interface IBiometricAuthentication
{
    bool IsBiometricHardwareAvailable { get; }
    Task<AuthenticationResponse> AuthenticateAsync(AuthenticationRequest request, CancellationToken token);
}

public class BiometricAuthenticationService : IBiometricAuthentication
{
    public static IBiometricAuthentication Default { get; } = new BiometricAuthenticationService();

    public bool IsBiometricHardwareAvailable => false;

    public Task<AuthenticationResponse> AuthenticateAsync(AuthenticationRequest request, CancellationToken token)
        => Task.FromResult(new AuthenticationResponse { Status = AuthenticationStatus.NotAvailable, ErrorMessage = "This device has no biometric sensor." });
}
