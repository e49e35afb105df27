/*
 * Declares a client type with no members of its own, so all its behaviour comes from SyncClient
 * and the IClient contract.
 */
using PrinoVex.Communication;
using PrinoVex.Communication.Address_and_Port;
using PrinoVex.Communication.Models;
using PrinoVex.Data;
using PrinoVex.Data.DataAttendance;
using PrinoVex.Database.Data;
using PrinoVex.Database.Data.DataUser;
using PrinoVex.Database.Data.DataUser.Models;
using PrinoVex.Database.Data.DataWeaponry;
using PrinoVex.Database.Data.DataWeaponry.Models;
using PrinoVex.Database.Models;
using PrinoVex.MemberAdministration;
using PrinoVex.Weaponry;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Internal, so usable only within its own assembly; the empty body means instances act exactly
    /// as SyncClient defines.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
    }
}
