/*
 * Carries a SalesDataHistory record and a FromSetting flag as event data. Both are set once in the
 * constructor and exposed only through read-only properties.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Core.CoreEventArgs
{
  public class SalesDataHistoryEventArgs
  {
    public SalesDataHistoryEventArgs(SalesDataHistory salesDataHistory, bool fromSetting)
    {
      _SalesDataHistory = salesDataHistory;
      _FromSetting = fromSetting;
    }

    SalesDataHistory _SalesDataHistory;
    public SalesDataHistory SalesDataHistory
    {
      get { return _SalesDataHistory; }
    }

    bool _FromSetting;
    public bool FromSetting
    {
      get { return _FromSetting; }
    }
  }
}
