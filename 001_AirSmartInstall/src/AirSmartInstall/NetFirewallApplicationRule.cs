/*
 * Manages Windows Firewall rules through COM policy objects created from ProgIDs. It can add an
 * inbound allow rule for one program path, remove a rule by name, and check whether a name exists.
 * Each method creates a fresh policy object and returns failures rather than throwing: an HRESULT,
 * 0 on success, or false. MainWindow calls IsExist, then RemoveRule, then AddRule.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using NetFwTypeLib; // Include namespace for Network Access Firewall 2.0 TYpe Library

namespace AirSmartInstall
{
    class NetFirewallApplicationRule
    {
        /// <summary>
        /// Returned at once, without touching the firewall, when a required name or path is empty.
        /// </summary>
        public const int E_INVALIDARG = -2147024809;

        public int AddRule(string ruleName, string ruleGroupName, string ruleDescription, string ruleAppPath)
        {
            int HRESULT = 0;
            // An empty string gets E_INVALIDARG. A null argument throws here, before the try
            // block.
            if (ruleName.Length == 0 || ruleAppPath.Length == 0)
            {
                HRESULT = E_INVALIDARG;
                return HRESULT;
            }

            try
            {
                INetFwRule firewallRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));

                firewallRule.Name = ruleName;
                firewallRule.Grouping = ruleGroupName;
                firewallRule.Description = ruleDescription;
                firewallRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                firewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                firewallRule.ApplicationName = ruleAppPath;
                firewallRule.Protocol = 256; // any protocol
                firewallRule.Enabled = true;
                // Need Windows Vista or higher
                firewallRule.InterfaceTypes = "All";
                firewallRule.EdgeTraversal = false;

                // The rule is fully configured before Rules.Add stores it in the policy. Adding a
                // name that already exists creates a second rule, so callers remove the old one
                // first.
                INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                firewallPolicy.Rules.Add(firewallRule);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());

                // GetHRForException converts the caught exception into its HRESULT, so callers see
                // a nonzero code instead of an exception. The Console line only logs.
                HRESULT = Marshal.GetHRForException(ex);
            }

            return HRESULT;
        }

        public int RemoveRule(string ruleName)
        {
            int HRESULT = 0;
            if (ruleName.Length == 0)
            {
                HRESULT = E_INVALIDARG;
                return HRESULT;
            }

            try
            {
                INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                firewallPolicy.Rules.Remove(ruleName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());

                HRESULT = Marshal.GetHRForException(ex);
            }

            return HRESULT;
        }

        public bool IsExist(string ruleName)
        {
            bool back = false;
            if (ruleName.Length == 0)
            {
                return back;
            }

            try
            {
                INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                // Scans every rule and compares names exactly, with ordinal case-sensitive string
                // equality. A COM error stops the scan and leaves the result false, so a failure
                // reads as "no rule".
                foreach (INetFwRule rule in firewallPolicy.Rules)
                {
                    if (rule.Name == ruleName)
                    {
                        back = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }

            return back;
        }
    }
}
