using UnityEngine;
using Xunit;
using Example;
using static Tests.Play;

namespace Tests
{
    public class StartAndAccountTests
    {
        [Fact]
        public void J1_StartUp_ReachesMenuWithConfigAndData()
        {
            ToMenu();
            Assert.Equal("Menu", ActiveScene);
            Assert.False(EvdaVo.RemoteConfigController.Instance.InMaintenance);
            Assert.Equal("ES", IPRestriction.Instance.CurrentCountryCode);
        }
    }
}
