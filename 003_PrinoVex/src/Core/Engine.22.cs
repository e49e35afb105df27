/*
 * Returns the short name of the first treasurer row from the database, converting an empty model
 * when no row exists.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        public async Task<string> GetTreasurerShortName()
        {
            var result = await Database.GetTreasurer();
            var treasurer = await MemberData.Convert(result.FirstOrDefault() ?? new ShooterDataModel());
            return treasurer.ShortName;
        }
    }
}
