using Microsoft.Maui.Devices;
using PrinoVex.Database.Models;
using PrinoVex.Host;
using PrinoVex.Models;
using PrinoVex.SYTAREX.Controls;
using PrinoVex.SYTAREX.Models;

namespace PrinoVex.Tests;

/// <summary>
/// SYTAREX scoring: the score card control the scores page shows (the fixture and helpers are
/// RegisterTests').
/// </summary>
public sealed partial class RegisterTests
{
    /// <summary>
    /// Choosing a member's card fills the control with ten targets (the stored one among them); a
    /// score entered on a target is stored and read back, and the card's average follows.
    /// </summary>
    [Fact]
    public async Task SytarexScoreCard_EnteredScoreIsStoredAndReadBack()
    {
        using var database = UseAsEngineDatabase();
        using var host = new HostPlatform(DevicePlatform.WinUI);
        host.Start();
        var (control, card) = await OpenCard(host, firstScore: 90);

        Assert.Equal(10, host.Invoke(() => control.SytarexScoreCard.SytarexRegisteredScores.Count));
        Assert.Equal("Precisie", host.Invoke(() => control.SytarexScoreCard.Description));
        host.Invoke(() => control.SytarexScoreCard.SytarexRegisteredScores.Single(s => s.CardNumber == 2).Score = 80);

        await Until(async () => (await _db.GetResultsBySytarexCard(card.RowGuid)).Any(r => r.CardNumber == 2 && r.Score == 80));
        SytarexResults stored = (await _db.GetResultsBySytarexCard(card.RowGuid)).Single(r => r.CardNumber == 2);
        Assert.Equal(card.MemberRowGuid, stored.MemberRowGuid);
        Assert.Equal(card.SytarexTypeRowGuid, stored.SytarexTypeRowGuid);
        await Until(() => Task.FromResult(host.Invoke(() => control.SytarexScoreCard.AverageScore) == 85));
    }

    /// <summary>
    /// A score above 150 is refused: the target is stored with 0.
    /// </summary>
    [Fact]
    public async Task SytarexScoreCard_ScoreAbove150IsStoredAsZero()
    {
        using var database = UseAsEngineDatabase();
        using var host = new HostPlatform(DevicePlatform.WinUI);
        host.Start();
        var (control, card) = await OpenCard(host, firstScore: 90);

        host.Invoke(() => control.SytarexScoreCard.SytarexRegisteredScores.Single(s => s.CardNumber == 1).Score = 151);

        await Until(async () => (await _db.GetResultsBySytarexCard(card.RowGuid)).Single(r => r.CardNumber == 1).Score == 0);
        Assert.Equal(0u, host.Invoke(() => control.SytarexScoreCard.SytarexRegisteredScores.Single(s => s.CardNumber == 1).Score));
    }

    private async Task<(SytarexScoreCardControl, SytarexCards)> OpenCard(HostPlatform host, uint firstScore)
    {
        ShooterDataModel member = (await _db.SaveMember(new ShooterDataModel { Lid_NR = 7001, Name = "Smit", RowGuid = Guid.NewGuid() }, false))!;
        SytarexTypes type = await _db.SaveSytarexTypes(new SytarexTypes { Name = "P", Description = "Precisie", RowGuid = Guid.NewGuid() }, false);
        SytarexCards card = await _db.SaveSytarexCards(new SytarexCards { RowGuid = Guid.NewGuid(), MemberRowGuid = member.RowGuid, SytarexTypeRowGuid = type.RowGuid, CaliberRowGuid = Guid.NewGuid(), SytarexYear = DateTime.Now.Year });
        await _db.SaveSytarexResults(new SytarexResults { RowGuid = Guid.NewGuid(), SytarexCardRowGuid = card.RowGuid, SytarexTypeRowGuid = type.RowGuid, MemberRowGuid = member.RowGuid, CardNumber = 1, Score = firstScore }, false);

        var control = host.Invoke(() => new SytarexScoreCardControl());
        host.Invoke(() =>
        {
            control.MemberData.RowGuid = member.RowGuid;
            control.SytarexCaliber = new SytarexCaliberModel { RowGuid = card.CaliberRowGuid, SytarexCardRowGuid = card.RowGuid };
            return true;
        });
        await Until(() => Task.FromResult(host.Invoke(() => control.SytarexScoreCard.SytarexRegisteredScores.Count) == 10));
        return (control, card);
    }
}
