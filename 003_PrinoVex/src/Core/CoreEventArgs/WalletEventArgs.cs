/*
 * Read-only event data pairing a Wallet with a FromSetting flag, both fixed at construction.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Core.CoreEventArgs
{
  public class WalletEventArgs
  {
    public WalletEventArgs(Wallet wallet, bool fromSetting)
    {
      _Wallet = wallet;
      _FromSetting = fromSetting;
    }

    Wallet _Wallet;
    public Wallet Wallet
    {
      get { return _Wallet; }
    }

    bool _FromSetting;
    public bool FromSetting
    {
      get { return _FromSetting; }
    }
  }
}
