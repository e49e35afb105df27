using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;

namespace PrinoVex.SYTAREX.Controls;

/// <summary>
/// Members of the score-card tile that its layout, its bindable properties and the SYTAREX card
/// control name and no file declares: the constructor, the two button handlers raising the tile's
/// events, the card text per target number, and clearing and reloading the tile.
/// </summary>
public partial class SytarexScoreCardResultControl
{
    public SytarexScoreCardResultControl()
    {
        _SempaphoreSlim_Load = new SemaphoreSlim(1, 1);
        InitializeComponent();
        SetCardText();
    }

    public event OnCardHandoutHandler? OnCardHandout
    {
        add => _onCardHandout += value;
        remove => _onCardHandout -= value;
    }

    public event OnPrintAgainHandler? OnPrintAgain
    {
        add => _onPrintAgain += value;
        remove => _onPrintAgain -= value;
    }

    private void ButtonHandOutClicked(object sender, EventArgs e) => _onCardHandout?.Invoke(this, TargetNumber, SytarexCardRowGuid);

    private void ButtonPrintAgainClicked(object sender, EventArgs e) => _onPrintAgain?.Invoke(this, TargetNumber, SytarexCardRowGuid);

    /// <summary>
    /// Cards 1 to 5 come with the competition card, 6 to 10 are extra cards (see
    /// SytarexCardControl.OnTarget); any other number shows no text.
    /// </summary>
    private void SetCardText()
    {
        uint targetNumber = TargetNumber;
        if (targetNumber == 0 || targetNumber > 10)
        {
            CardText = string.Empty;
            return;
        }
        string suffix = targetNumber == 1 || targetNumber == 8 ? "ste" : "de";
        CardText = $"{(targetNumber < 6 ? "€ 0,00" : "€ 0,50")}\r\n{targetNumber}{suffix} kaart";
        CardColor = targetNumber < 6 ? Colors.Green : Colors.Red;
    }

    public Task ClearCard()
    {
        SytarexScore = new SytarexScoreCardResultModel();
        ColumnPosition1 = 0;
        CardPosition1 = default;
        CardPosition2 = default;
        ButtonHandOutIsVisible = false;
        LabelScoreIsVisible = false;
        ButtonPrintAgainIsVisible = false;
        SetCardText();
        return Task.CompletedTask;
    }

    public async Task Reload()
    {
        await ClearCard();
        await Load();
    }

    private void UnlockLoad() => _SempaphoreSlim_Load.Release();

    private bool IsCurrentSytarexResult(SytarexResults sytarexResult) =>
        sytarexResult.SytarexCardRowGuid == SytarexCardRowGuid && sytarexResult.CardNumber == TargetNumber;
}
