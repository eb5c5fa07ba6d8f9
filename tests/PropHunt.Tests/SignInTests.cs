// The first start of the game gets a name and registers; a second start signs in by profile; a refused sign-in says so.
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SignInTests
{
    [Fact]
    public void FirstStartRegistersAndSecondSignsInWithSavedCredentials()
    {
        using var world = new World();
        world.LoadMenu();
        var saved = UserCredentials.Load();
        Assert.NotNull(saved);
        var name = PlayerInfo.Instance.username;
        Assert.Matches("^[A-Z][a-z]+[A-Z][a-z]+[0-9]{2}$", name);
        Assert.Equal((saved.id, saved.token), (PlayerInfo.Instance.uid, PlayerInfo.Instance.token));
        Assert.Equal(name, PhotonNetwork.playerName);
        Assert.True(PhotonNetwork.connected);
        Assert.Equal(name, world.Obj("MainMenu/Player").GetComponent<Text>().text);
        Assert.Contains("/user/register", world.Log);
        // The launch event went through before the advert config came.
        Assert.False(bl_PhotonGame.Instance.justLaunched);

        int at = world.Log.Length;
        world.Reset(keepPrefs: true);
        Assert.False(PhotonNetwork.connected);
        world.LoadMenu();
        var second = world.Log.Substring(at);
        Assert.Contains("/user/my", second);
        Assert.DoesNotContain("/name/getnew", second);
        Assert.DoesNotContain("/user/register", second);
        Assert.Equal(saved.id, UserCredentials.Load().id);
        Assert.Equal(name, PhotonNetwork.playerName);
        Assert.True(PhotonNetwork.connected);
        Assert.Equal(name, world.Obj("MainMenu/Player").GetComponent<Text>().text);
    }

    // Saved credentials the service does not know: the sign-in is refused and the menu says so at once.
    [Fact]
    public void ARefusedSignInShowsTheServiceError()
    {
        using var world = new World();
        UserCredentials.Save(999999, "stale");
        SceneManager.LoadScene(UnityConstants.Scenes.MainMenu);
        world.Tick();
        Assert.True(world.RunUntil(() => World.Shown("ConnectionErrors/ApiError"), 1), world.Log);
    }
}
