/*
 * Stores ammunition and member-category records received from a remote peer in the local database,
 * passing each to its matching save call with the flag set to true.
 */
using PrinoVex.Database.Base;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    private async Task SaveRemoteDataLocaly(Database.Models.Ammunition remoteData)
    {
        await App.Engine.Database.SaveAmmunition(remoteData, true);
    }

    /// <summary>
    /// The compiler picks this overload by the argument's static type, and awaiting it lets a
    /// failed save reach the caller.
    /// </summary>
    async Task SaveRemoteDataLocaly(MemberCategories remoteData)
    {
        await App.Engine.Database.SaveMemberCategories(remoteData, true);
    }
}
