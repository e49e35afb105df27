/*
 * Holds one card's scores and keeps AverageScore, the mean of the best five nonzero scores,
 * current. Scores added through Add trigger a recalculation on the main thread when they report an
 * update. AddMissingScores pads the card with zero scores, and ReorderScores interleaves the
 * collection's halves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PrinoVex.SYTAREX.Models;

public partial class SytarexScoreCardModel : ObservableObject
{
    [ObservableProperty]
    private string _description;

    public ObservableCollection<SytarexScoreModel> SytarexRegisteredScores { get; set; } = new();

    [ObservableProperty]
    private double averageScore;

    public void Add(SytarexScoreModel score)
    {
        score.ScoreUpdated += delegate
        {
            MainThread.BeginInvokeOnMainThread(() => CalculateAverage());
        };
        SytarexRegisteredScores.Add(score);
    }

    public void AddMissingScores(Guid memberRowGuid, Guid sytarexTypeRowGuid, Guid sytarexCardRowGuid, int numberOfTargets)
    {
        // Only card numbers above the current count are checked. With 2 scores and 5 targets it
        // looks for cards 3, 4 and 5, and it adds nothing once the count reaches numberOfTargets.
        uint startIndex = (uint)SytarexRegisteredScores.Count;
        for (uint i = startIndex; i < numberOfTargets; i++)
        {
            if (SytarexRegisteredScores.FirstOrDefault((SytarexScoreModel x) => x.CardNumber == i + 1) == null)
            {
                Add(new SytarexScoreModel
                {
                    CardNumberString = "Schijf " + (i + 1).ToString(),
                    CardNumber = i + 1,
                    Score = 0,
                    RowGuid = Guid.NewGuid(),
                    MemberRowGuid = memberRowGuid,
                    SytarexTypeRowGuid = sytarexTypeRowGuid,
                    SytarexCardRowGuid = sytarexCardRowGuid
                });
            }
        }
    }

    /// <summary>
    /// Interleaves the two halves in place. With six scores 1..6, the moves 3→1, 4→3 and 5→5 give
    /// 1,4,2,5,3,6.
    /// </summary>
    public void ReorderScores()
    {
        int count = SytarexRegisteredScores.Count;
        int half = count / 2;
        for (int i = 0; i < count - 1; i++)
        {
            SytarexRegisteredScores.Move(i + half, i + 1);
            i++;
            half--;
        }
    }

    public async void ClearScores()
    {
        SytarexRegisteredScores.Clear();
    }

    public void CalculateAverage()
    {
        IEnumerable<SytarexScoreModel> bestScores = SytarexRegisteredScores.OrderByDescending<SytarexScoreModel, uint>((SytarexScoreModel x) => x.Score)
                                  .Take<SytarexScoreModel>(5);
        // The sum includes zeros but the divisor counts only nonzero scores, so 10,9,8,0,0 gives
        // 27/3 = 9. With all zeros the previous AverageScore stays.
        double scoredCount = bestScores.Count((SytarexScoreModel x) => x.Score > 0);
        if (scoredCount == 0)
        {
            return;
        }
        AverageScore = bestScores.Sum<SytarexScoreModel>((SytarexScoreModel x) => x.Score) / scoredCount;
    }
}
