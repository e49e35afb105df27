/*
 * Builds an HTML results page for one shooter. It loads shooter data from the given date onward,
 * the member record and that member's scores, then renders all three into an embedded template.
 */
using System;
using System.Threading.Tasks;

using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        public async Task<string> GetShooterResults(string email, DateOnly mindate)
        {
            var baseName = "PrinoVex.HtmlFiles.WedstrijduitslagViewer.html";
            var shooters = await App.Engine.Database.ShooterData(0, mindate, email);
            MemberData member = await App.Engine.Database.GetMemberByEmail(email);
            // Scores are keyed by the member's RowGuid, so the member lookup above must finish
            // before this query.
            var scores = await App.Engine.Database.GetShooterScoreModelByMember(member.RowGuid);
            return App.Engine.HtmlRender(baseName, new { Member = member, Results = shooters, Scores = scores }).Result;
        }
    }
}
