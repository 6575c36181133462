using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SmokeTests : SceneTest
{
    [Fact]
    public void MenuLoads()
    {
        Load("Menu");
        Loop.Run(0.1f);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Contains("[sound] lamp_hum", Log);
    }
}
