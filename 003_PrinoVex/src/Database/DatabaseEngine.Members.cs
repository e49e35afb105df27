/*
 * Saves members and member memos through the shared _conn connection and computes pending-fee
 * counters. A memo save also saves the current SystemData.Member and then reloads that member's
 * memos. ResetCounterPendingFees refreshes one of two static counters. When it is given a code, it
 * also builds a MembersFees summary from the NR_FeeCode setting.
 */
#nullable enable
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    /// <summary>
    /// Static, so the count is shared by every DatabaseEngine; it stays null until
    /// ResetCounterPendingFees sets it.
    /// </summary>
    private static int? failedFeesCounter;

    public static int? FailedFeesCounter => failedFeesCounter;

    private static int? failedFeesMoneyCounter;

    public static int? FailedFeesCounterMoney => failedFeesMoneyCounter;

    /// <summary>
    /// Save Member with memo
    /// </summary>
    public async Task<MemberMemos?> SaveMemberMemoAsync(MemberMemos memo, System.Windows.MessageBoxResult result,
        bool isLogging = true, string? msgText = null)
    {
        // A Cancel result leaves the database untouched and returns null; any other result saves.
        if (result == System.Windows.MessageBoxResult.Cancel) return null;

        await _conn.InsertAsync(memo);

        if (isLogging)
        {
            if (msgText is null)
                DatabaseHelpers.Current.SendMessage("Memo aan lid toegevoegd");
            else
                DatabaseHelpers.Current.SendMessage(msgText);
        }

        // The current member is saved with the same result and default logging, so a second
        // message follows the memo message.
        await SaveMemberAsync(SystemData.Member!, result);
        // Spins until SystemData.ApiRunning turns false before reloading memos.
        while (SystemData.ApiRunning) { }
        // Memos are looked up by Memb_ID, falling back to ID while Memb_ID is still 0.
        await LoadMemberMemosAsync(SystemData.Member!.Memb_ID != 0 ? SystemData.Member.Memb_ID : SystemData.Member.ID);
        
        return memo;

    }

    /// <summary>
    /// Save Member
    /// </summary>
    public async Task<Members?> SaveMemberAsync(Members member, System.Windows.MessageBoxResult result, bool isLogging = true, bool isNew = false,
        string? msgText = null)
    {
        if (result == System.Windows.MessageBoxResult.Cancel) return null;

        // A zero ID or isNew inserts the row. The code relies on the insert having set ID, copies
        // it to Memb_ID, and writes it back with a second update so the stored row carries it.
        if (member.ID == 0 || isNew)
        {
            await _conn.InsertAsync(member);
            member.Memb_ID = member.ID;
            await _conn.UpdateAsync(member);
        }
        else
        {
            await _conn.UpdateAsync(member);
        }

        if (isLogging)
        {
            if (msgText is null)
            {
                DatabaseHelpers.Current.SendMessage($"Lid opgeslagen - ID: {member.ID}");
            }
            else
            {
                DatabaseHelpers.Current.SendMessage(msgText);
            }
        }

        return member;
    }

    /// <summary>
    /// Save pending fee
    /// </summary>
    public async Task<MembersFees?> SavePendingFeeAsync(MembersFees fee, bool isNew = false)
    {
        return null;
    }

// *** Set OFF Pending Membership Fees ***
    public async Task<MembersFees?> ResetCounterPendingFees(string? code = null, bool isMoney = false)
    {
        // Each call refreshes only one of the two counters, chosen by isMoney.
        if (!isMoney)
            failedFeesCounter = FailsCounterMemberFeesPending();
        else
            failedFeesMoneyCounter = FailsCounterMoneyPending();

        if (code is null)
            return null;

        // A non-null code only lets the lookup run; its value is replaced by the NR_FeeCode
        // setting.
        await LoadSetting("NR_FeeCode");
        code = _settingsCache["NR_FeeCode"].ValueText;
        if (code is null)
            return null;

        // Keeps the first run of non-digit characters, so "AB12" gives "AB"; a code made only of
        // digits returns null here.
        var searchCode = Regex.Match(code, @"[^\d]+").Value;
        if (searchCode.Length == 0)
            return null;

        var toDo = FindFirstDateFee(searchCode);

        var rows = 0;
        var fee = new MembersFees();

        foreach (var row in toDo)
        {
            rows += row.X_MembFee_ID.Length;
            fee.ID = row.ID;
            fee.RekeningActief = row.X_MembFee_ID;
        }

        // RekeningCount is the total length of all X_MembFee_ID values, integer-divided by the
        // prefix length. For example, rows of lengths 4 and 6 with prefix "AB" give 10 / 2 = 5. ID
        // and RekeningActief come from the last row; with no rows they stay default and the count
        // is 0.
        fee.RekeningCount = rows / searchCode.Length;

        return fee;
    }
}
