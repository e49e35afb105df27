/*
 * Read-only event data holding a list of wallet transaction histories and a FromSetting flag.
 */
namespace PrinoVex.Core.CoreEventArgs
{
  public class WalletTransactionHistoryEventArgs
  {
    public WalletTransactionHistoryEventArgs(List<PrinoVex.Database.Models.WalletTransactionHistory> histories, bool fromSetting)
    {
      // Only the list reference is stored, so later changes to the caller's list show through
      // Histories.
      _Histories = histories;
      _FromSetting = fromSetting;
    }

    List<PrinoVex.Database.Models.WalletTransactionHistory> _Histories;
    public List<PrinoVex.Database.Models.WalletTransactionHistory> Histories
    {
      get { return _Histories; }
    }

    bool _FromSetting;
    public bool FromSetting
    {
      get { return _FromSetting; }
    }
  }
}
