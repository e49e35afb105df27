/*
 * Acts on a successful login according to the destination in the response: each known mode logs
 * the member's name, and only member mode navigates to a new page.
 */
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.ViewsMobile;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class LoginPage
{
    async Task NavigateAfterAuthenticationAsync(AuthenticationResponse response)
    {
        var destination = response.GetLoginDestination();
        switch (destination)
        {
            case EnumLoginDestination.Desktop:
                // Desktop and kiosk only log here; the page stays where it is.
                await _Logger.InformationAsync($"User {response.Member.Naam} logged in successfully for desktop mode");
                break;
            
            case EnumLoginDestination.Member:
                await _Logger.InformationAsync($"User {response.Member.Naam} logged in successfully for member mode");
                // Pushes onto the current navigation stack, so the user can go back to the login
                // page.
                await Navigation.PushAsync(new MemberPage());
                break;
            
            case EnumLoginDestination.Kiosk:
                await _Logger.InformationAsync($"User {response.Member.Naam} logged in successfully for kiosk mode");
                break;
            
            default:
                // Any other value only records a warning and does not navigate.
                _Logger.LogWarning("LoginPage: Unknown login destination after authentication.");
                break;
        }
    }
}
