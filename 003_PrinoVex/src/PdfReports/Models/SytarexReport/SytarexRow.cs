/*
 * Stores a report row's text, number, value and flag fields, and splits the work of averaging a
 * row's best scores into small static steps, each of which picks a next state number through
 * nextState. CollectTopScores copies Score1..Score10 into a list, takes the five highest and
 * counts how many of those are above zero; ComputeAverage divides their sum by that count and
 * opens an enumerator over them. For each enumerated value, the Match/Check/Select steps walk
 * Score1 to Score10 and tag the first equal score that is not yet selected, by adding 1000 to it
 * and setting its Selected flag. A separate Unmarked/Restore chain subtracts 1000 from each score
 * at or above 1000, and a Positive chain tests Score1..Score5 for being above zero. The averaging
 * steps share one set of ref locals (scores, topScores, topCount, average, enumerator, current),
 * so a value written by one step is read by a later one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PrinoVex.PdfReports.Models.SytarexReport;

internal partial class SytarexRow
{
    /// <summary>
    /// Plain per-row storage. Each field has a matching GetX/SetX step below that returns or stores
    /// it unchanged and sets exitKind to 0.
    /// </summary>
    private string text1;
    private int number;
    private string text2;
    private string text3;
    private string text4;
    private int value1;
    private int value2;
    private int value3;
    private int value4;
    private int value5;
    private int value6;
    private int value7;
    private int value8;
    private int value9;
    private int value10;
    private bool flag1;
    private bool flag2;
    private bool flag3;
    private bool flag4;
    private bool flag5;
    private bool flag6;
    private bool flag7;
    private bool flag8;
    private bool flag9;
    private bool flag10;

    /// <summary>
    /// Runs once before the type is first used, so whatever InitializeStatics prepares is in place
    /// before any step below executes.
    /// </summary>
    static SytarexRow() => InitializeStatics();

    private static double
        CheckScore10Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // An already selected Score10 gives 1*1+63 = 64, the same state that SkipScore and the
        // Select steps choose, so the value goes on without a tag; otherwise the result is 63.
        int state = (row.Score10Selected ? 1 : 0) * 1 + 63;
        nextState = state;
        return default;
    }

    private static double CheckScore1Selected(ref int nextState, ref int exitKind, ref int resumeState,
        Exception error, ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores,
        ref double topCount, ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // A selected Score1 gives 37, which matches the no-match result of
        // ReadCurrentAndMatchScore1, so a score that is already used is passed over just like an
        // unequal one; an unselected Score1 gives 36.
        int state = (row.Score1Selected ? 1 : 0) * 1 + 36;
        nextState = state;
        return default;
    }

    private static double MatchScore4(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
        ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
        ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // An equal value gives ((1-1)*-1*2)+44 = 44. An unequal one gives ((0-1)*-1*2)+44 = 46,
        // the same state CheckScore4Selected yields for an already selected Score4, so both cases
        // lead to the same next step.
        int state = ((current == row.Score4 ? 1 : 0) + -1) * -1 * 2 + 44;
        nextState = state;
        return default;
    }

    private static void SetNumber(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        // Stores the value as given, with no range check, and reports a plain finish through
        // exitKind 0.
        row.number = value;
        exitKind = 0;
    }

    private static bool RestoreScore7(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Takes the 1000 marker off Score7, then tests Score8 with the same arithmetic as
        // CheckScore8Unmarked (below 1000 gives 86, otherwise 85). Restoring one score therefore
        // flows straight into the decision for the next one.
        row.Score7 = row.Score7 - 1000;
        int state = (row.Score8 < 1000 ? 1 : 0) * 1 + 85;
        nextState = state;
        return default;
    }

    private static bool RestoreScore8(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Same pattern one position later: Score8 drops by 1000, then Score9 below 1000 gives 88
        // and otherwise 87, matching CheckScore9Unmarked.
        row.Score8 = row.Score8 - 1000;
        int state = (row.Score9 < 1000 ? 1 : 0) * 1 + 87;
        nextState = state;
        return default;
    }

    private static void SetValue9(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        row.value9 = value;
        exitKind = 0;
    }

    private static string GetText4(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        string result = row.text4;
        exitKind = 0;
        return result;
    }

    private static bool GetFlag4(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag4;
        exitKind = 0;
        return result;
    }

    private static double
        MatchScore5(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Equal to current gives 47; unequal gives 49, which is also CheckScore5Selected's result
        // when Score5 is already selected.
        int state = ((current == row.Score5 ? 1 : 0) + -1) * -1 * 2 + 47;
        nextState = state;
        return default;
    }

    private static int GetValue1(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value1;
        exitKind = 0;
        return result;
    }

    private static bool CheckScore2Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // A score under 1000 carries no marker. Score2 = 85 gives 74, while a tagged Score2 of
        // 1085 gives 73, the same state RestoreScore1 picks for that case.
        int state = (row.Score2 < 1000 ? 1 : 0) * 1 + 73;
        nextState = state;
        return default;
    }

    private static bool CheckScore6Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score6 below 1000 gives 82, otherwise 81; RestoreScore5 computes the identical choice
        // after unmarking Score5.
        int state = (row.Score6 < 1000 ? 1 : 0) * 1 + 81;
        nextState = state;
        return default;
    }

    private static bool GetFlag6(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag6;
        exitKind = 0;
        return result;
    }

    private static void SetText4(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, string value)
    {
        row.text4 = value;
        exitKind = 0;
    }

    private static double
        ComputeAverage(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // The sum covers all five values taken, zeros included, while topCount counts only those
        // above zero. For example, top five 90, 80, 70, 0, 0 sum to 240, and with topCount 3 the
        // average is 80. The int sum is divided by a double, so fractions are kept (250 / 3 gives
        // 83.33...).
        double result = topScores.Sum() / topCount;
        average = result;
        // A fresh enumerator runs the ordering query over scoreList again. The list holds copies,
        // so the +1000 tags later added to the row's scores don't change the values it yields.
        // State 33 follows.
        IEnumerator<int> scoreEnumerator = topScores.GetEnumerator();
        enumerator = scoreEnumerator;
        nextState = 33;
        return default;
    }

    private static double
        CollectTopScores(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // ResetScore runs before the copy, so the ten values taken below are whatever it leaves in
        // the row's scores.
        row.ResetScore();
        // Exactly ten slots, one for each of Score1..Score10, written in that order below.
        int size = 10;
        scoreCount = size;
        // Step 3: Create a List<T> and set its count
        List<int> scoreList = new(scoreCount);
        // SetCount makes the ten slots part of the list's Count so AsSpan exposes all of them; a
        // list created with capacity alone has Count 0 and would give an empty span.
        CollectionsMarshal.SetCount(scoreList, scoreCount);
        // Step 4: Retrieve a Span<T> for the List<T>
        Span<int> scoreSpan = CollectionsMarshal.AsSpan(scoreList);
        // The span writes straight into the list's backing array, so the assignments below fill
        // scoreList itself. The span stays valid only while the list is not resized.
        scores = scoreSpan;
        // Step 5: Assign values to each element
        scores[0] = row.Score1;
        scores[1] = row.Score2;
        scores[2] = row.Score3;
        scores[3] = row.Score4;
        scores[4] = row.Score5;
        scores[5] = row.Score6;
        scores[6] = row.Score7;
        scores[7] = row.Score8;
        scores[8] = row.Score9;
        scores[9] = row.Score10;

        // OrderByDescending followed by Take(5) is lazy, so it is evaluated against scoreList each
        // time topScores is counted, summed or enumerated. Ties keep list order, and with ten
        // inputs it always yields five values.
        IEnumerable<int> best = scoreList.OrderByDescending(score => score).Take(5);
        topScores = best;
        // Only values above zero are counted. Top five 90, 80, 0, 0, -5 give topCount 2, even
        // though all five go into the later sum.
        double positiveCount = topScores.Count(score => score > 0);
        topCount = positiveCount;
        // topCount 0 gives ((1-1)*-1*1)+31 = 31. Any positive count gives ((0-1)*-1*1)+31 = 32, so
        // the zero case takes a different next state from every other count.
        int state = ((0 == topCount ? 1 : 0) + -1) * -1 * 1 + 31;
        nextState = state;
        return default;
    }

    private static bool RestoreScore5(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Unmarks Score5, then picks 82 when Score6 is below 1000 and 81 otherwise, the same
        // choice CheckScore6Unmarked makes.
        row.Score5 = row.Score5 - 1000;
        int state = (row.Score6 < 1000 ? 1 : 0) * 1 + 81;
        nextState = state;
        return default;
    }

    private static double
        CheckScore9Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Selected gives 61, matching MatchScore9's unequal result; not selected gives 60.
        int state = (row.Score9Selected ? 1 : 0) * 1 + 60;
        nextState = state;
        return default;
    }

    private static double
        CheckScore8Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Selected gives 58, matching MatchScore8's unequal result; not selected gives 57.
        int state = (row.Score8Selected ? 1 : 0) * 1 + 57;
        nextState = state;
        return default;
    }

    private static bool CheckResetScore(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // A true result from ResetScore gives 0*5+92 = 92 and false gives 97. State 97 is also
        // where each CheckScoreNPositive step goes when its score is not above zero.
        int offset;
        if (row.ResetScore())
            offset = 0;
        else
        {
            offset = 1;
        }

        int state = offset * 5 + 92;
        nextState = state;
        return default;
    }

    private static double
        ReturnAverage(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Hands back the average that ComputeAverage stored, finishing with exitKind 0.
        double result = average;
        exitKind = 0;
        return result;
    }

    private static double
        MatchScore9(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Equal gives 59; unequal gives 61, the same state as an already selected Score9.
        int state = ((current == row.Score9 ? 1 : 0) + -1) * -1 * 2 + 59;
        nextState = state;
        return default;
    }

    private static double
        CheckScore7Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Selected gives 55, the unequal result of MatchScore7; not selected gives 54.
        int state = (row.Score7Selected ? 1 : 0) * 1 + 54;
        nextState = state;
        return default;
    }

    private static void SetValue8(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        row.value8 = value;
        exitKind = 0;
    }

    private static void SetFlag3(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag3 = value;
        exitKind = 0;
    }

    private static bool GetFlag1(ref int nextState,
        ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag1;
        exitKind = 0;
        return result;
    }

    private static bool CheckScore3Positive(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score3 above zero gives 95; zero or negative gives ((0-1)*-1*2)+95 = 97.
        int state = ((row.Score3 > 0 ? 1 : 0) + -1) * -1 * 2 + 95;
        nextState = state;
        return default;
    }

    private static bool ReturnFalse(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Ends with false and exitKind 0 without reading or changing any field.
        bool result = false;
        exitKind = 0;
        return result;
    }

    private static int GetValue2(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value2;
        exitKind = 0;
        return result;
    }

    private static int GetValue10(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value10;
        exitKind = 0;
        return result;
    }

    private static double
        MoveToNextScore(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // MoveNext true gives 1*-31+65 = 34 and false gives 65, so having another top value and
        // running out lead to distinct states. SelectScore10 repeats this same arithmetic.
        int state = (enumerator.MoveNext() ? 1 : 0) * -31 + 65;
        nextState = state;
        return default;
    }

    private static double
        SelectScore5(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Adding 1000 lifts Score5 out of the 0..999 range (70 becomes 1070), so the Unmarked
        // checks later find it and it can no longer equal another value from the top five; the
        // flag records the same choice. 64 is the state used after score 10 is passed over, so no
        // later score is tested for this value.
        row.Score5 = row.Score5 + 1000;
        row.Score5Selected = true;
        nextState = 64;
        return default;
    }

    private static double
        SkipScore(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Leaves the row unchanged and picks 64, the state the Select steps also use after
        // tagging.
        nextState = 64;
        return default;
    }

    private static void SetFlag1(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag1 = value;
        exitKind = 0;
    }

    private static int GetValue8(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value8;
        exitKind = 0;
        return result;
    }

    private static double
        SelectScore10(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Tags Score10 like the other Select steps, but advances the enumerator itself with
        // MoveToNextScore's arithmetic (34 when another value exists, 65 when done) instead of
        // going through 64.
        row.Score10 = row.Score10 + 1000;
        row.Score10Selected = true;
        int state = (enumerator.MoveNext() ? 1 : 0) * -31 + 65;
        nextState = state;
        return default;
    }

    private static double
        DisposeEnumerator(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Releases the enumerator over the top scores and sets exitKind to 3, the same value
        // LeaveFinally sets without disposing anything.
        enumerator.Dispose();
        exitKind = 3;
        return default;
    }

    private static bool CheckScore3Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score3 below 1000 gives 76, otherwise 75, matching what RestoreScore2 computes after
        // unmarking Score2.
        int state = (row.Score3 < 1000 ? 1 : 0) * 1 + 75;
        nextState = state;
        return default;
    }

    private static bool GetFlag8(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag8;
        exitKind = 0;
        return result;
    }

    private static void SetFlag4(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag4 = value;
        exitKind = 0;
    }

    private static void SetFlag5(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag5 = value;
        exitKind = 0;
    }

    private static double
        SelectScore8(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Example: Score8 = 65 becomes 1065 and Score8Selected is set, then state 64 follows.
        row.Score8 = row.Score8 + 1000;
        row.Score8Selected = true;
        nextState = 64;
        return default;
    }

    private static double
        CheckEnumerator(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // A non-null enumerator gives 67 and a null one gives 68, so the dispose path can be told
        // apart from the case where no enumerator was assigned.
        int state = (enumerator != null ? 0 : 1) * 1 + 67;
        nextState = state;
        return default;
    }

    private static string GetText1(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        string result = row.text1;
        exitKind = 1;
        return result;
    }

    private static double
        MatchScore2(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Equal gives 38; unequal gives 40, the same state CheckScore2Selected gives for an
        // already selected Score2.
        int state = ((current == row.Score2 ? 1 : 0) + -1) * -1 * 2 + 38;
        nextState = state;
        return default;
    }

    private static bool CheckScore10Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score10 below 1000 gives 90, otherwise 89, the same test RestoreScore9 makes after
        // unmarking Score9.
        int state = (row.Score10 < 1000 ? 1 : 0) * 1 + 89;
        nextState = state;
        return default;
    }

    private static int GetValue5(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value5;
        exitKind = 0;
        return result;
    }

    private static void SetFlag8(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag8 = value;
        exitKind = 0;
    }

    private static double
        CheckScore2Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Selected gives 40, shared with MatchScore2's unequal result; not selected gives 39.
        int state = (row.Score2Selected ? 1 : 0) * 1 + 39;
        nextState = state;
        return default;
    }

    private static int GetValue9(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value9;
        exitKind = 0;
        return result;
    }

    private static string GetText3(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        string result = row.text3;
        exitKind = 0;
        return result;
    }

    private static bool GetFlag2(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag2;
        exitKind = 0;
        return result;
    }

    private static void SetFlag2(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag2 = value;
        exitKind = 0;
    }

    private static void SetFlag10(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag10 = value;
        exitKind = 0;
    }

    private static bool CheckScore1Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Starts the unmarking chain: Score1 below 1000 gives 72, and at or above 1000 gives 71.
        // Scores are expected to stay below 1000, because a real score of 1000 or more takes the
        // same branch as a tagged one.
        int state = (row.Score1 < 1000 ? 1 : 0) * 1 + 71;
        nextState = state;
        return default;
    }

    private static double
        SelectScore4(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Tags Score4 (for example 40 becomes 1040) and marks it selected before moving to state
        // 64.
        row.Score4 = row.Score4 + 1000;
        row.Score4Selected = true;
        nextState = 64;
        return default;
    }

    private static void SetFlag6(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag6 = value;
        exitKind = 0;
    }

    private static bool CheckScore2Positive(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score2 above zero gives 94; otherwise 3+94 = 97. The multipliers 4, 3, 2 and 1 in the
        // four Positive checks all send a failing score to 97.
        int state = ((row.Score2 > 0 ? 1 : 0) + -1) * -1 * 3 + 94;
        nextState = state;
        return default;
    }

    private static bool RestoreScore10(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // The last link of the chain: after Score10's marker is removed there is no next score to
        // test, so it finishes with true and exitKind 0.
        row.Score10 = row.Score10 - 1000;
        bool result = true;
        exitKind = 0;
        return result;
    }

    private static bool ReturnTrue(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Ends with true and exitKind 0; nothing on the row changes.
        bool result = true;
        exitKind = 0;
        return result;
    }

    private static double
        SelectScore1(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Duplicates example: with top values 80, 80 and Score1 = Score4 = 80, the first 80 tags
        // Score1 (now 1080 and selected), so the second 80 no longer matches it and goes on to tag
        // Score4.
        row.Score1 = row.Score1 + 1000;
        row.Score1Selected = true;
        nextState = 64;
        return default;
    }

    private static void SetText2(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, string value)
    {
        row.text2 = value;
        exitKind = 0;
    }

    private static int GetValue7(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value7;
        exitKind = 0;
        return result;
    }

    private static double
        SelectScore3(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Tags Score3 with the same +1000 offset and flag, so the restore chain can later find it
        // and take the offset off.
        row.Score3 = row.Score3 + 1000;
        row.Score3Selected = true;
        nextState = 64;
        return default;
    }

    private static bool RestoreScore1(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Unmarks Score1, then decides on Score2: below 1000 gives 74, otherwise 73.
        row.Score1 = row.Score1 - 1000;
        int state = (row.Score2 < 1000 ? 1 : 0) * 1 + 73;
        nextState = state;
        return default;
    }

    private static void SetFlag9(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag9 = value;
        exitKind = 0;
    }

    private static void SetValue7(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        row.value7 = value;
        exitKind = 0;
    }

    private static bool RestoreScore2(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Unmarks Score2, then decides on Score3: below 1000 gives 76, otherwise 75.
        row.Score2 = row.Score2 - 1000;
        int state = (row.Score3 < 1000 ? 1 : 0) * 1 + 75;
        nextState = state;
        return default;
    }

    private static bool GetFlag5(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag5;
        exitKind = 0;
        return result;
    }

    private static double
        CheckScore3Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Selected gives 43, matching MatchScore3's unequal result; not selected gives 42.
        int state = (row.Score3Selected ? 1 : 0) * 1 + 42;
        nextState = state;
        return default;
    }

    private static double
        SelectScore6(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Tags Score6 by adding 1000 and setting its flag, then moves to state 64.
        row.Score6 = row.Score6 + 1000;
        row.Score6Selected = true;
        nextState = 64;
        return default;
    }

    private static bool
        CheckScore4Positive(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score4 above zero gives 96; otherwise ((0-1)*-1*1)+96 = 97.
        int state = ((row.Score4 > 0 ? 1 : 0) + -1) * -1 * 1 + 96;
        nextState = state;
        return default;
    }

    private static int GetValue4(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value4;
        exitKind = 0;
        return result;
    }

    private static double
        SelectScore9(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Tags Score9 by adding 1000 and setting its flag, then moves to state 64.
        row.Score9 = row.Score9 + 1000;
        row.Score9Selected = true;
        nextState = 64;
        return default;
    }

    private static int GetValue6(ref int nextState, ref int exitKind, ref int resumeState,
        SytarexRow row)
    {
        int result = row.value6;
        exitKind = 0;
        return result;
    }

    private static bool RestoreScore3(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Unmarks Score3, then decides on Score4: below 1000 gives 78, otherwise 77.
        row.Score3 = row.Score3 - 1000;
        int state = (row.Score4 < 1000 ? 1 : 0) * 1 + 77;
        nextState = state;
        return default;
    }

    private static int GetNumber(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.number;
        exitKind = 0;
        return result;
    }

    private static bool CheckScore1Positive(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score1 = 12 gives ((1-1)*-1*4)+93 = 93; Score1 of zero or below gives ((0-1)*-1*4)+93 =
        // 97.
        int state = ((row.Score1 > 0 ? 1 : 0) + -1) * -1 * 4 + 93;
        nextState = state;
        return default;
    }

    private static double
        ReturnZero(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Produces 0.0 as the result with exitKind 0, leaving average and the other ref locals
        // untouched.
        double result = 0;
        exitKind = 0;
        return result;
    }

    private static double
        MatchScore3(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Equal gives 41; unequal gives 43, the same as an already selected Score3.
        int state = ((current == row.Score3 ? 1 : 0) + -1) * -1 * 2 + 41;
        nextState = state;
        return default;
    }

    private static bool CheckScore4Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score4 below 1000 gives 78, otherwise 77, the same test RestoreScore3 makes.
        int state = (row.Score4 < 1000 ? 1 : 0) * 1 + 77;
        nextState = state;
        return default;
    }

    private static void SetText1(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, string value)
    {
        row.text1 = value;
        exitKind = 0;
    }

    private static int GetValue3(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        int result = row.value3;
        exitKind = 0;
        return result;
    }

    private static bool
        CheckScore5Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score5 below 1000 gives 80, otherwise 79, the same test RestoreScore4 makes.
        int state = (row.Score5 < 1000 ? 1 : 0) * 1 + 79;
        nextState = state;
        return default;
    }

    private static bool GetFlag3(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag3;
        exitKind = 0;
        return result;
    }

    private static bool GetFlag10(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag10;
        exitKind = 0;
        return result;
    }

    private static bool CheckScore9Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score9 below 1000 gives 88, otherwise 87, the same test RestoreScore8 makes.
        int state = (row.Score9 < 1000 ? 1 : 0) * 1 + 87;
        nextState = state;
        return default;
    }

    private static double
        CheckScore4Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Selected gives 46, matching MatchScore4's unequal result; not selected gives 45.
        int state = (row.Score4Selected ? 1 : 0) * 1 + 45;
        nextState = state;
        return default;
    }

    private static bool
        RestoreScore9(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Unmarks Score9, then decides on Score10: below 1000 gives 90, otherwise 89.
        row.Score9 = row.Score9 - 1000;
        int state = (row.Score10 < 1000 ? 1 : 0) * 1 + 89;
        nextState = state;
        return default;
    }

    private static double
        MatchScore6(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Equal gives 50; unequal gives 52, the same as an already selected Score6.
        int state = ((current == row.Score6 ? 1 : 0) + -1) * -1 * 2 + 50;
        nextState = state;
        return default;
    }

    private static void SetValue2(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        row.value2 = value;
        exitKind = 0;
    }

    private static double
        ReadCurrentAndMatchScore1(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Stores the enumerator's value in current, so MatchScore2..MatchScore10 all compare
        // against the same number. With current 80, Score1 = 80 gives 35 and any other Score1
        // gives 37.
        int value = enumerator.Current;
        current = value;
        int state = ((current == row.Score1 ? 1 : 0) + -1) * -1 * 2 + 35;
        nextState = state;
        return default;
    }

    private static bool RestoreScore6(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Unmarks Score6, then decides on Score7: below 1000 gives 84, otherwise 83.
        row.Score6 = row.Score6 - 1000;
        int state = (row.Score7 < 1000 ? 1 : 0) * 1 + 83;
        nextState = state;
        return default;
    }

    private static bool CheckScore8Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score8 below 1000 gives 86, otherwise 85, the same test RestoreScore7 makes.
        int state = (row.Score8 < 1000 ? 1 : 0) * 1 + 85;
        nextState = state;
        return default;
    }

    private static double
        LeaveFinally(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Sets exitKind 3 as DisposeEnumerator does, but leaves the enumerator as it is.
        exitKind = 3;
        return default;
    }

    private static void SetText3(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, string value)
    {
        row.text3 = value;
        exitKind = 0;
    }

    private static bool CheckScore7Unmarked(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Score7 below 1000 gives 84, otherwise 83, the same test RestoreScore6 makes.
        int state = (row.Score7 < 1000 ? 1 : 0) * 1 + 83;
        nextState = state;
        return default;
    }

    private static bool IsScore5Positive(ref int nextState, ref int exitKind, ref int resumeState,
        SytarexRow row)
    {
        // Unlike the CheckScoreNPositive steps, returns the comparison itself as the result with
        // exitKind 0; Score5 = 0 yields false.
        bool result = row.Score5 > 0;
        exitKind = 0;
        return result;
    }

    private static void SetValue6(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        row.value6 = value;
        exitKind = 0;
    }

    private static void SetFlag7(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, bool value)
    {
        row.flag7 = value;
        exitKind = 0;
    }

    private static bool RestoreScore4(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        // Unmarks Score4, then decides on Score5: below 1000 gives 80, otherwise 79.
        row.Score4 = row.Score4 - 1000;
        int state = (row.Score5 < 1000 ? 1 : 0) * 1 + 79;
        nextState = state;
        return default;
    }

    private static double
        LeaveWithResult(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Records 69 in resumeState next to exitKind 5, keeping the state to continue from apart
        // from nextState.
        exitKind = 5;
        resumeState = 69;
        return default;
    }

    private static double
        CheckScore5Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Selected gives 49, matching MatchScore5's unequal result; not selected gives 48.
        int state = (row.Score5Selected ? 1 : 0) * 1 + 48;
        nextState = state;
        return default;
    }

    private static void SetValue1(ref int nextState, ref int exitKind, ref int resumeState,
        SytarexRow row, int value)
    {
        row.value1 = value;
        exitKind = 0;
    }

    private static void SetValue5(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        row.value5 = value;
        exitKind = 0;
    }

    private static double
        MatchScore7(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Equal gives 53; unequal gives 55, the same as an already selected Score7.
        int state = ((current == row.Score7 ? 1 : 0) + -1) * -1 * 2 + 53;
        nextState = state;
        return default;
    }

    private static double
        MatchScore8(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Equal gives 56; unequal gives 58, the same as an already selected Score8.
        int state = ((current == row.Score8 ? 1 : 0) + -1) * -1 * 2 + 56;
        nextState = state;
        return default;
    }

    private static void SetValue10(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        // Stores the value as given and finishes with exitKind 0, like the other setters.
        row.value10 = value;
        exitKind = 0;
    }

    private static void
        SetValue4(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        row.value4 = value;
        exitKind = 0;
    }

    private static bool GetFlag9(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag9;
        exitKind = 0;
        return result;
    }

    private static double
        SelectScore7(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Tags Score7 by adding 1000 and setting its flag, then moves to state 64.
        row.Score7 = row.Score7 + 1000;
        row.Score7Selected = true;
        nextState = 64;
        return default;
    }

    private static double
        MatchScore10(ref int nextState, ref int exitKind, ref int resumeState, Exception error, ref int scoreCount,
            ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount, ref double average,
            ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Equal gives 62. Unequal gives 64 directly, because no score after Score10 remains to
        // test for this value.
        int state = ((current == row.Score10 ? 1 : 0) + -1) * -1 * 2 + 62;
        nextState = state;
        return default;
    }

    private static double
        CheckScore6Selected(ref int nextState, ref int exitKind, ref int resumeState, Exception error,
            ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores, ref double topCount,
            ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Selected gives 52, matching MatchScore6's unequal result; not selected gives 51.
        int state = (row.Score6Selected ? 1 : 0) * 1 + 51;
        nextState = state;
        return default;
    }

    private static bool GetFlag7(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        bool result = row.flag7;
        exitKind = 0;
        return result;
    }

    private static void SetValue3(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row, int value)
    {
        row.value3 = value;
        exitKind = 0;
    }

    private static string GetText2(ref int nextState, ref int exitKind, ref int resumeState, SytarexRow row)
    {
        string result = row.text2;
        // Returns text2 as stored, which is null if SetText2 was never called, since string fields
        // start as null.
        exitKind = 0;
        return result;
    }

    private static double
        SelectScore2(ref int nextState, ref int exitKind, ref int resumeState,
            Exception error, ref int scoreCount, ref Span<int> scores, ref IEnumerable<int> topScores,
            ref double topCount, ref double average, ref IEnumerator<int> enumerator, ref int current, SytarexRow row)
    {
        // Tags Score2 by adding 1000 and setting its flag, then moves to state 64 so no later
        // score is matched for this value.
        row.Score2 = row.Score2 + 1000;
        row.Score2Selected = true;
        nextState = 64;
        return default;
    }
}
