using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scene and the engine's frames are shared by every test, so they run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MenuTests
{
    private readonly GameManager _game = GameScene.Build();

    private static string Sprite(string name) => GameObject.Find(name).GetComponent<Image>().sprite.name;

    [Fact]
    public void StartUpShowsTheAnimatedMainMenu()
    {
        Assert.NotNull(GameObject.Find("RecordText"));
        foreach (string hidden in new[] { "SpawnPositions", "Bullets", "ScoreText", "StartingText", "HealthPanel", "CreditsPanel", "BackButton" })
        {
            Assert.Null(GameObject.Find(hidden));
        }
        Assert.True(Camera.main.transform.position == new Vector3(-4.8f, -5.9f, -10));
        Assert.Equal(12, Camera.main.orthographicSize);

        Assert.Equal("screen_1", Sprite("MainMenu"));
        Assert.Equal("bubble_1", Sprite("MainMenu2"));
        GameScene.Play(0.1f);
        Assert.Equal("screen_2", Sprite("MainMenu"));
        GameScene.Play(0.05f);
        Assert.Equal("bubble_2", Sprite("MainMenu2"));
    }

    [Fact]
    public void CreditsGlideInAndBackReturnsToTheMenu()
    {
        _game.ClickButtonCredits();
        Assert.Null(GameObject.Find("MenuPanel"));
        GameScene.Play(3.1f);
        Assert.True(Camera.main.transform.position == new Vector3(-14.6f, 2.2f, -10));
        Assert.Equal(3.3f, Camera.main.orthographicSize, 3);
        Assert.Equal(1, GameObject.Find("CreditsImage").GetComponent<SpriteRenderer>().color.a);
        Assert.NotNull(GameObject.Find("CreditsPanel"));

        _game.ClickButtonBack();
        Assert.Null(GameObject.Find("BackButton"));
        GameScene.Play(3.1f);
        Assert.True(Camera.main.transform.position == new Vector3(-4.8f, -5.9f, -10));
        Assert.NotNull(GameObject.Find("MenuPanel"));
        Assert.Null(GameObject.Find("CreditsPanel"));
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        _game.ClickButtonQuit();
        Assert.True(Engine.QuitRequested);
    }
}
