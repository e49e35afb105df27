/*
 * Keeps one identifier per installation. LoadHostGuidAsync reads it from secure storage, or
 * creates and saves a new one, and HostGuid then returns it. Call the loader first: until then
 * HostGuid is Guid.Empty, and the getter calls Debugger.Break.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex;
using Microsoft.Maui.Storage;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace PrinoVex.Communication.Models
{
  /// <summary>
  /// Dit is de unieke informatie die een de Host (mobiele app) in deze applicatie opgeeft
  /// </summary>
  internal class UniqueHostModel
  {
    private Guid _HostGuid;

    public Guid HostGuid
    {
      get
      {
        if (Guid.Empty == _HostGuid)
          Debugger.Break();
        return _HostGuid;
      }
    }

    public async Task LoadHostGuidAsync()
    {
      string hostGuid = await SecureStorage.Default.GetAsync("HostGuid");
      if (hostGuid == null)
      {
        Guid newGuid = Guid.NewGuid();
        hostGuid = newGuid.ToString();
        await SecureStorage.Default.SetAsync("HostGuid", hostGuid);
        if (Guid.Empty == newGuid)
          Debugger.Break();
        _HostGuid = newGuid;
      }
      else
      {
        // Guid.Parse throws FormatException if the stored text is not a valid GUID.
        Guid storedGuid = Guid.Parse(hostGuid);
        if (Guid.Empty == storedGuid)
          Debugger.Break();
        _HostGuid = storedGuid;
      }
    }
  }
}
