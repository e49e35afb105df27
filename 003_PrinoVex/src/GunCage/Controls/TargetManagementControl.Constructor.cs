using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace PrinoVex.GunCage.Controls;

public partial class TargetManagementControl
{
    /// <summary>
    /// The constructor the settings pages' XAML uses: the logger comes from the engine's log
    /// factory.
    /// </summary>
    public TargetManagementControl() : this((App.Engine.LogFactory ?? NullLoggerFactory.Instance).CreateLogger<TargetManagementControl>()) { }
}
