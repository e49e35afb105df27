/*
 * Lists three member overview kinds; None equals zero, so it is the default value.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;

namespace PrinoVex.Controls
{
    public enum eMemberOverviewType
    {
        None,
        Name,
        MemberOverview
    }

}
