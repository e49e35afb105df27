namespace PrinoVex.PdfReports.Models.SytarexReport;

/// <summary>
/// The row's ten scores as the SYTAREX report fills and marks them: a score counted among the best
/// is marked by adding 1000 and setting its Selected flag.
/// </summary>
internal partial class SytarexRow
{
    public int Score1 { get; set; }
    public bool Score1Selected { get; set; }
    public int Score2 { get; set; }
    public bool Score2Selected { get; set; }
    public int Score3 { get; set; }
    public bool Score3Selected { get; set; }
    public int Score4 { get; set; }
    public bool Score4Selected { get; set; }
    public int Score5 { get; set; }
    public bool Score5Selected { get; set; }
    public int Score6 { get; set; }
    public bool Score6Selected { get; set; }
    public int Score7 { get; set; }
    public bool Score7Selected { get; set; }
    public int Score8 { get; set; }
    public bool Score8Selected { get; set; }
    public int Score9 { get; set; }
    public bool Score9Selected { get; set; }
    public int Score10 { get; set; }
    public bool Score10Selected { get; set; }

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void InitializeStatics() { }

    /// <summary>Takes the marks off again (the 1000 and the flag), so a new count starts from the plain scores.</summary>
    public bool ResetScore()
    {
        if (Score1Selected) { Score1 -= 1000; Score1Selected = false; }
        if (Score2Selected) { Score2 -= 1000; Score2Selected = false; }
        if (Score3Selected) { Score3 -= 1000; Score3Selected = false; }
        if (Score4Selected) { Score4 -= 1000; Score4Selected = false; }
        if (Score5Selected) { Score5 -= 1000; Score5Selected = false; }
        if (Score6Selected) { Score6 -= 1000; Score6Selected = false; }
        if (Score7Selected) { Score7 -= 1000; Score7Selected = false; }
        if (Score8Selected) { Score8 -= 1000; Score8Selected = false; }
        if (Score9Selected) { Score9 -= 1000; Score9Selected = false; }
        if (Score10Selected) { Score10 -= 1000; Score10Selected = false; }
        return true;
    }
}
