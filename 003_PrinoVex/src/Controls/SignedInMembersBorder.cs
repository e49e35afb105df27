/*
 * A border that answers member data requests by passing them to its content when that content
 * implements the same interface.
 */
using Microsoft.Extensions.Logging;

using PrinoVex.Models;

namespace PrinoVex.Controls;

internal class SignedInMembersBorder : Border, SignedInMembersInterface
{
    private readonly ILogger<SignedInMembersBorder> _Log;

    public MemberData GetMemberData()
    {
        if (Content is not SignedInMembersInterface memberDataBorder)
        {
            // Logs only when a logger exists and the information level is enabled.
            if (_Log?.IsEnabled(LogLevel.Information) == true)
            {
                _Log.LogInformation("SignedInMembersBorder content is not a control using SignedInMembersInterface.");
            }
            return new MemberData();
        }
        return memberDataBorder.GetMemberData();
    }
}
