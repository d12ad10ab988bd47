/*
 * Checks that the firewall rule helper rejects an empty rule name or program path with
 * E_INVALIDARG, and reports no rule under an empty name.
 */
using AirSmartInstall;
using Xunit;

namespace Tests
{
    public class AirSmartInstallTests
    {
        [Fact]
        public void FirewallRuleRefusesEmptyNameOrProgramPath()
        {
            NetFirewallApplicationRule rule = new NetFirewallApplicationRule();

            Assert.Equal(NetFirewallApplicationRule.E_INVALIDARG, rule.AddRule("", MainWindow.VR_CLIENT_GROUP_NAME, MainWindow.VR_CLIENT_DESCRIPTION, MainWindow.VR_CLIENT_PATHx64));
            Assert.Equal(NetFirewallApplicationRule.E_INVALIDARG, rule.AddRule(MainWindow.VR_CLIENT_FRIENDLY_NAME, MainWindow.VR_CLIENT_GROUP_NAME, MainWindow.VR_CLIENT_DESCRIPTION, ""));
            Assert.Equal(NetFirewallApplicationRule.E_INVALIDARG, rule.RemoveRule(""));
            // IsExist answers with a bool, so an empty name is expected to give false.
            Assert.False(rule.IsExist(""));
        }
    }
}
