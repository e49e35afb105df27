/*
 * Wraps one score card result for data binding; the factory builds it from a database record, and
 * the generated Score setter keeps ScoreText in step through the change hook.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;

namespace PrinoVex.SYTAREX.Models;

public partial class SytarexScoreCardResultModel : ObservableObject
{
    [ObservableProperty]
    uint score;

    [ObservableProperty]
    string scoreText;

    [ObservableProperty]
    uint cardNumber;

    [ObservableProperty]
    DateTime cardHandOutDate;

    public static SytarexScoreCardResultModel FromDatabaseModel(SytarexResults result)
    {
        SytarexScoreCardResultModel model = new()
        {
            CardNumber = result.CardNumber
        };

        // A record with no hand-out date leaves Score at 0 and the date at DateTime.MinValue, so
        // no score is shown.
        if (result.CardHandOutDate > DateTime.MinValue)
        {
            model.Score = result.Score;
            model.CardHandOutDate = result.CardHandOutDate;
        }
        return model;
    }

    /// <summary>
    /// Score 0 gives empty text, 999 a fixed label, and any other value its digits, e.g. 42 becomes
    /// "42".
    /// </summary>
    partial void OnScoreChanged(uint value)
    {
        if (Score == 0)
        {
            ScoreText = string.Empty;
        }
        else if (value == 999)
        {
            ScoreText = "Niet ingevoerd";
        }
        else
        {
            ScoreText = value.ToString();
        }
    }
}
