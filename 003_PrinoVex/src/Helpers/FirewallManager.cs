// Windows firewall rules (NetFwTypeLib): the Windows host's, built only there (like Communication/Firewall/CheckRules.cs).
#if WINDOWS
using Microsoft.Extensions.Logging;
using NetFwTypeLib;
using System.Security.Principal;

namespace PrinoVex.Helpers
{
    public class FirewallManager
    {
        public enum Protocol : int
        {
            ICMPv4 = 1,
            IGMP = 2,
            IPv4 = 4,
            TCP = 6,
            UDP = 17,
            IPv6 = 41,
            ANY = 256
        }

        public enum Direction : int
        {
            Inbound = 0,
            Outbound = 1
        }

        /// <summary>
        /// These values are bit flags that can be combined. All is zero and so cannot be combined
        /// with the others.
        /// </summary>
        public enum InterfaceTypeFlags : int
        {
            All = 0,
            Lan = 1,
            Wireless = 2,
            RemoteAccess = 4
        }

        public enum FirewallAction : int
        {
            Block = 0,
            Allow = 1
        }

        public enum RuleStatus : int
        {
            /// <summary>
            /// DoesNotExists is also the result when the lookup itself fails.
            /// </summary>
            DoesNotExists = 0,
            Disabled = 1,
            Allowed = 2,
            Blocked = 3
        }

        public static bool IsAdministrator()
        {
            try
            {
                // Any failure while reading the identity is treated as not being an administrator,
                // so callers can safely treat false as "don't try privileged changes".
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception ex)
            {
                App.Engine.LogFactory.CreateLogger<FirewallManager>().LogError(ex, "Failed to determine if the current user is an administrator.");
                return false;
            }
        }

        /// <summary>
        /// Reports only the current profile's state. A missing ProgID, a failed activation or any
        /// COM error all report false.
        /// </summary>
        public static bool IsFirewallEnabled()
        {
            try
            {
                Type? mngrType = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                if (null == mngrType)
                {
                    return false;
                }
                object? fwmgr = Activator.CreateInstance(mngrType);
                if (fwmgr == null)
                {
                    return false;
                }
                return ((INetFwMgr)fwmgr).LocalPolicy.CurrentProfile.FirewallEnabled;
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, String.Empty);
                return false;
            }
        }

        /// <summary>
        /// Uses the legacy firewall manager. Any lookup or COM failure is logged and reported as
        /// DoesNotExists, so callers cannot tell an error apart from a missing entry.
        /// </summary>
        public static RuleStatus GetRuleStatus(string programPath)
        {
            try
            {
                Type? mngrType = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                if (null == mngrType)
                {
                    return RuleStatus.DoesNotExists;
                }
                INetFwMgr? netFwMgr = Activator.CreateInstance(mngrType) as INetFwMgr;
                if (netFwMgr == null)
                {
                    return RuleStatus.DoesNotExists;
                }
                // Only the authorized-application list of the current profile is searched, with a
                // case-insensitive exact path match. This overload never returns Blocked: a listed
                // program is either Allowed or Disabled.
                foreach (INetFwAuthorizedApplication app in netFwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications)
                {
                    if (app.ProcessImageFileName.Equals(programPath, StringComparison.OrdinalIgnoreCase))
                    {
                        if (app.Enabled)
                        {
                            return RuleStatus.Allowed;
                        }
                        return RuleStatus.Disabled;
                    }
                }

                return RuleStatus.DoesNotExists;
            }catch(Exception ex)
            {
                App.Engine.Logger.LogError(ex,String.Empty);
                return RuleStatus.DoesNotExists;
            }
        }

        /// <summary>
        /// Uses the newer policy object, which sees every rule in the rule set. The result can be
        /// Allowed, Blocked, Disabled or DoesNotExists.
        /// </summary>
        public static RuleStatus GetRuleStatus(string ruleName, string programPath)
        {
            try
            {
                Type? netFwpolicy3Type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");

                if (null == netFwpolicy3Type)
                {
                    return RuleStatus.DoesNotExists;
                }

                INetFwPolicy2? netPolicy = Activator.CreateInstance(netFwpolicy3Type) as INetFwPolicy2;

                if (netPolicy == null)
                {
                    return RuleStatus.DoesNotExists;
                }

                foreach (INetFwRule rule in netPolicy.Rules)
                {
                    // A rule counts as a match when its name or its application path equals the
                    // argument, ignoring case. Only the first match in enumeration order decides
                    // the result, even if later matching rules differ in state.
                    bool nameMatches = rule.Name != null && rule.Name.Equals(ruleName, StringComparison.OrdinalIgnoreCase);
                    if (!nameMatches)
                    {
                        if (rule.ApplicationName == null || !rule.ApplicationName.Equals(programPath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }
                    if (rule.Enabled)
                    {
                        if (rule.Action == NET_FW_ACTION_.NET_FW_ACTION_ALLOW)
                        {
                            return RuleStatus.Allowed;
                        }
                        return RuleStatus.Blocked;
                    }
                    // A disabled rule reports Disabled whatever its action, so Blocked is returned
                    // only for an enabled rule whose action is not Allow.
                    return RuleStatus.Disabled;
                }

                return RuleStatus.DoesNotExists;
            }catch(Exception ex)
            {
                App.Engine.Logger.LogError(ex, String.Empty);
                return RuleStatus.DoesNotExists;
            }
        }
        
        /// <summary>
        /// The new entry is created enabled and added to the current profile only. The method
        /// returns without logging if either COM class is unavailable.
        /// </summary>
        public static void AddProgram(string programName, string programPath)
        {
            try
            {
                Type? type = Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication");
                if (null == type)
                {
                    return;
                }
                INetFwAuthorizedApplication? authorizedApplication = Activator.CreateInstance(type) as INetFwAuthorizedApplication;
                if (authorizedApplication == null)
                {
                    return;
                }
                authorizedApplication.Name = programName;
                authorizedApplication.ProcessImageFileName = programPath;
                authorizedApplication.Enabled = true;
                Type? mngrType = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                if (null == mngrType)
                {
                    return;
                }
                INetFwMgr? fwmgr = Activator.CreateInstance(mngrType) as INetFwMgr;
                if (fwmgr == null)
                {
                    return;
                }
                // This add only happens once the manager has been created, so a missing manager
                // leaves the built entry unused.
                fwmgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(authorizedApplication);
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, String.Empty);
            }
        }
        public static void RemoveProgram(string programPath)
        {
            try
            {
                Type? mngrType = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                if (null == mngrType)
                {
                    return;
                }
                INetFwMgr? fwmgr = Activator.CreateInstance(mngrType) as INetFwMgr;
                if (fwmgr == null)
                {
                    return;
                }
                // The authorized-application list is keyed by image path, so the path must be the
                // same one that was used when the program was added.
                fwmgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Remove(programPath);
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, String.Empty);
            }
        }

        public static void AddPort(string portName, int port, bool enabled, Protocol protocol)
        {
            try
            {
                Type? type = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");
                if (null == type)
                {
                    return;
                }
                INetFwOpenPort? netFwOpenPort = Activator.CreateInstance(type) as INetFwOpenPort;
                if (netFwOpenPort == null)
                {
                    return;
                }
                netFwOpenPort.Name = portName;
                netFwOpenPort.Port = port;
                netFwOpenPort.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                netFwOpenPort.Enabled = enabled;

                // Only TCP, UDP and ANY map to an open-port protocol. Any other value throws here,
                // and the throw is caught by the general handler below, so it is only logged.
                if (protocol == Protocol.TCP)
                {
                    netFwOpenPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                }
                else if (protocol == Protocol.UDP)
                {
                    netFwOpenPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
                }
                else if (protocol == Protocol.ANY)
                {
                    netFwOpenPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
                }
                else
                {
                    throw new Exception("Protocol not supported.");
                }


                Type? mngrType = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                if (null == mngrType)
                {
                    return;
                }
                INetFwMgr? fwmgr = Activator.CreateInstance(mngrType) as INetFwMgr;
                if (fwmgr == null)
                {
                    return;
                }
                // Adds the port only to the current profile's globally open ports, with scope set
                // to all addresses.
                fwmgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(netFwOpenPort);
            }
            catch (UnauthorizedAccessException ex)
            {
                App.Engine.Logger.LogError(ex, "This user is not an administrator and is unable to create firewall rules in the system. Make sure to run the software with the appropriate credentials to allow the firewall rules to be created.");
                return;
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, String.Empty);
                return;
            }
        }
        public static void RemovePort(int port, Protocol protocol)
        {
            try
            {
                NET_FW_IP_PROTOCOL_ fwProtocol;
                if (protocol == Protocol.TCP)
                {
                    fwProtocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                }
                else if (protocol == Protocol.UDP)
                {
                    fwProtocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
                }
                else if (protocol == Protocol.ANY)
                {
                    fwProtocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
                }
                else
                {
                    throw new Exception("Protocol not supported.");
                }

                Type? mngrType = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                if (null == mngrType)
                {
                    return;
                }
                INetFwMgr? fwmgr = Activator.CreateInstance(mngrType) as INetFwMgr;
                if (fwmgr == null)
                {
                    return;
                }

                // Removal uses the port and protocol pair as the key, so removing with ANY does
                // not remove an entry stored as TCP or UDP.
                fwmgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Remove(port, fwProtocol);
            }
            catch(Exception ex)
            {
                App.Engine.Logger.LogError(ex, String.Empty);
            }
        }
        public static bool IsPortOpen(int port, Protocol protocol)
        {
            try
            {
                NET_FW_IP_PROTOCOL_ fwProtocol;
                if (protocol == Protocol.TCP)
                {
                    fwProtocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                }
                else if (protocol == Protocol.UDP)
                {
                    fwProtocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
                }
                else if (protocol == Protocol.ANY)
                {
                    fwProtocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
                }
                else
                {
                    throw new Exception("Protocol not supported.");
                }

                Type? mngrType = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                if (null == mngrType)
                {
                    return false;
                }
                INetFwMgr? fwmgr = Activator.CreateInstance(mngrType) as INetFwMgr;
                if (fwmgr == null)
                {
                    return false;
                }

                // A port counts as open when it is listed with the same protocol, whether or not
                // that entry is enabled. An entry stored as ANY does not match a TCP or UDP query.
                foreach (INetFwOpenPort port1 in fwmgr.LocalPolicy.CurrentProfile.GloballyOpenPorts)
                {
                    if (port1.Protocol != fwProtocol)
                    {
                        continue;
                    }
                    if (port1.Port == port)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex) { 
                App.Engine.Logger.LogError(ex, String.Empty);
            }
            return false;
        }

        /// <summary>
        /// Every failure, including a lack of administrator rights, is logged and swallowed, so the
        /// caller gets no signal that the rule was not created.
        /// </summary>
        public static void AddRule(string ruleName, string ruleDescription, string? applicationName, bool useThisRule, Protocol protocol, string? localPorts, string? remotePorts, string? localAddresses, string? remoteAddresses, Direction direction, bool edgeTraversal, InterfaceTypeFlags interfaceTypes, FirewallAction action)
        {
            try
            {
                Type? netFwRuleType = Type.GetTypeFromProgID("HNetCfg.FWRule");
                if (null == netFwRuleType)
                {
                    return;
                }
                INetFwRule? rule = Activator.CreateInstance(netFwRuleType) as INetFwRule;
                if (rule == null)
                {
                    return;
                }
                rule.Name = ruleName;
                rule.Description = ruleDescription;
                rule.ApplicationName = applicationName;
                rule.Enabled = useThisRule;
                // The Protocol enum values are the IANA protocol numbers, so the cast passes the
                // number straight through. For example, TCP gives 6 and ANY gives 256.
                rule.Protocol = (int)protocol;
                // Null port and address arguments leave the new rule's defaults in place, so null
                // means the field is left unset rather than being cleared.
                if (localPorts != null)
                {
                    rule.LocalPorts = localPorts;
                }
                if (remotePorts != null)
                {
                    rule.RemotePorts = remotePorts;
                }
                if (localAddresses != null)
                {
                    rule.LocalAddresses = localAddresses;
                }
                if (remoteAddresses != null)
                {
                    rule.RemoteAddresses = remoteAddresses;
                }

                // Any value other than Inbound, including an undefined number, produces an
                // outbound rule.
                if (direction == Direction.Inbound)
                {
                    rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                }
                else
                {
                    rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;
                }
                rule.EdgeTraversal = edgeTraversal;

                // All is zero, so it cannot be tested with a bit mask and is mapped to the literal
                // "All" before the flag checks run.
                if (interfaceTypes == InterfaceTypeFlags.All)
                {
                    rule.InterfaceTypes = "All";
                }
                else
                {
                    // Each flag that is set adds a leading comma, and the first character is
                    // stripped afterwards. For example, Lan | RemoteAccess (5) becomes
                    // ",Lan,RemoteAccess" and is then set as "Lan,RemoteAccess". If no known bit
                    // is set, InterfaceTypes keeps its default value.
                    string interfaces = "";
                    if ((interfaceTypes & InterfaceTypeFlags.Lan) > 0)
                    {
                        interfaces += ",Lan";
                    }
                    if ((interfaceTypes & InterfaceTypeFlags.Wireless) > 0)
                    {
                        interfaces += ",Wireless";
                    }
                    if ((interfaceTypes & InterfaceTypeFlags.RemoteAccess) > 0)
                    {
                        interfaces += ",RemoteAccess";
                    }
                    if (interfaces.Length > 0)
                    {
                        rule.InterfaceTypes = interfaces.Substring(1);
                    }
                }

                // Any value other than Allow, including an undefined number, produces a Block
                // rule.
                if (action == FirewallAction.Allow)
                {
                    rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                }
                else
                {
                    rule.Action = NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                }

                // The rule is fully configured before the policy object is obtained, so if the
                // policy cannot be created nothing is added and no error is logged.
                Type? netFwpolicy3Type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
                if (null == netFwpolicy3Type)
                {
                    return;
                }
                INetFwPolicy2? netPolicy = Activator.CreateInstance(netFwpolicy3Type) as INetFwPolicy2;
                if (netPolicy == null)
                {
                    return;
                }
                netPolicy.Rules.Add(rule);
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, String.Empty);
            }
        }

        public static void RemoveRule(string ruleName, string programPath)
        {
            try
            {
                Type? netFwpolicy3Type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
                if (null == netFwpolicy3Type)
                {
                    return;
                }
                INetFwPolicy2? netPolicy = Activator.CreateInstance(netFwpolicy3Type) as INetFwPolicy2;

                if (netPolicy == null)
                {
                    return;
                }
                // Collects every rule whose name or application path matches, ignoring case. A
                // rule with a null name or null application path can still match on the other
                // field.
                List<INetFwRule> rulesx = new List<INetFwRule>(2);
                foreach (INetFwRule rule in netPolicy.Rules)
                {
                    bool nameMatches = rule.Name != null && rule.Name.Equals(ruleName, StringComparison.OrdinalIgnoreCase);
                    bool programMatches = rule.ApplicationName != null && rule.ApplicationName.Equals(programPath, StringComparison.OrdinalIgnoreCase);
                    if (nameMatches || programMatches)
                    {
                        rulesx.Add(rule);
                    }
                }

                // Removal runs in a second pass over the collected list so the Rules collection is
                // not changed while it is being enumerated. Removal is by name, so it takes out
                // every rule with that name, including ones that matched only by program path.
                foreach (INetFwRule rule2 in rulesx)
                {
                    netPolicy.Rules.Remove(rule2.Name);
                }
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, String.Empty);
            }
        }
    }
}
#endif
