/*
 * Declares an interface for types that supply member data.
 */
using PrinoVex.Models;
using System.Net.Http.Json;

namespace PrinoVex.Controls;

internal interface SignedInMembersInterface
{
    public MemberData GetMemberData();
}
