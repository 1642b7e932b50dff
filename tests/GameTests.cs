/*
 * Plays the game through the stub engine as xUnit facts and checks what its active objects show.
 * xUnit makes a new GameTests for each fact, so each fact builds a fresh scene, seeds Random, then
 * drives the scene as a player would: button handlers called directly, the mouse set through
 * Input, and time passed as 1/60 s frames by GameScene.Play, Engine.Step or PlayWhile. Objects are
 * looked up by name among active ones only, so a hidden panel reads as null and a destroyed object
 * as false. Expected times and counts follow from whole-frame rounding and from the seed, so
 * changing either moves them.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scene and the engine's frames are shared by every test, so they run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// The field initializer runs before the constructor body, so Build and its first frame, in
    /// which GameManager starts, happen before Random is seeded; only randomness drawn in later
    /// frames follows the seed.
    /// </summary>
    private readonly GameManager _game = GameScene.Build();

    // Seed 1 spawns only EASY enemies for a while, the first two on Path1
    public GameTests()
    {
        Random.InitState(1);
    }

    /// <summary>
    /// Throws rather than returning null when the object is hidden or has no TMP_Text, so call it
    /// only on what is shown.
    /// </summary>
    private static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

    private static string Sprite(string name) => GameObject.Find(name).GetComponent<Image>().sprite.name;

    /// <summary>
    /// Copies made by Instantiate keep the prefab's name, so this counts spawned enemies and
    /// bubbles by that name; inactive and destroyed ones are left out.
    /// </summary>
    private static GameObject[] All(string name) => Engine.ActiveObjects().Where(obj => obj.name == name).ToArray();

    // Clicks Start and plays until the first enemy walks
    private void StartPlaying()
    {
        _game.ClickButtonStart();
        // 3.4 s is 204 frames: the countdown has ended and one enemy has spawned, as
        // StartCountsDownWhileTheCameraGlidesThenPlays checks at the same point.
        GameScene.Play(3.4f);
    }

    // Presses and releases the left button, then plays a frame
    private static void Click()
    {
        // Both edges land before the frame, so that frame sees Down and Up and counts the button
        // as held, and its end clears them: one tap within one frame.
        Input.SetMouseButton(0, true);
        Input.SetMouseButton(0, false);
        Engine.Step(GameScene.FrameTime);
    }

    private static void Aim(GameObject target)
    {
        // The pixel over the target's world position for the camera as it stands now, found the
        // way the host's show command finds it.
        Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
    }

    private static void Shoot(GameObject target)
    {
        Aim(target);
        Click();
    }

    private static void RightClick()
    {
        // Held for one frame with Down set; the release after it leaves only an Up flag for
        // whichever frame comes next.
        Input.SetMouseButton(1, true);
        Engine.Step(GameScene.FrameTime);
        Input.SetMouseButton(1, false);
    }

    // A hold of 0.6 s released on the first enemy; returns the bubble fired
    private static GameObject HoldAndRelease()
    {
        // 0.6 s is 36 frames with the button held; the aim moves to the first enemy only after the
        // hold, so the release frame sees Up with the cursor on it.
        Input.SetMouseButton(0, true);
        GameScene.Play(0.6f);
        Aim(GameObject.Find("Enemy"));
        Input.SetMouseButton(0, false);
        Engine.Step(GameScene.FrameTime);
        // The first Bubble in scene order, parents first, so with other bubbles still flying it
        // may not be the one just fired.
        return GameObject.Find("Bubble");
    }

    private static void PlayWhile(System.Func<bool> condition)
    {
        // At most 300 frames, 5 s, so a condition that stays true cannot hang the test; the
        // asserts after it then fail instead.
        for (int i = 0; i < 300 && condition(); i++)
        {
            Engine.Step(GameScene.FrameTime);
        }
    }

    [Fact]
    public void StartUpShowsTheAnimatedMainMenu()
    {
        Assert.NotNull(GameObject.Find("RecordText"));
        foreach (string hidden in new[] { "SpawnPositions", "Bullets", "ScoreText", "StartingText", "HealthPanel", "CreditsPanel", "BackButton" })
        {
            Assert.Null(GameObject.Find(hidden));
        }
        // Vector3 == allows 1e-5 of error while Equals is exact, hence Assert.True with == rather
        // than Assert.Equal for positions.
        Assert.True(Camera.main.transform.position == new Vector3(-4.8f, -5.9f, -10));
        Assert.Equal(12, Camera.main.orthographicSize);

        Assert.Equal("screen_1", Sprite("MainMenu"));
        Assert.Equal("bubble_1", Sprite("MainMenu2"));
        // 0.1 s is six frames and 0.05 s three, so the background has changed by 0.1 s and the
        // bubble art by 0.15 s.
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
        // 186 frames, after which the camera sits on the spot (-14.6, 2.2) where GameScene placed
        // CreditsImage.
        GameScene.Play(3.1f);
        Assert.True(Camera.main.transform.position == new Vector3(-14.6f, 2.2f, -10));
        // Compared to three decimal places, since the zoom is reached in float steps.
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

    [Fact]
    public void StartCountsDownWhileTheCameraGlidesThenPlays()
    {
        _game.ClickButtonStart();
        Assert.Null(GameObject.Find("MenuPanel"));
        Assert.NotNull(GameObject.Find("Bullets"));
        Assert.Equal("3", Text("StartingText"));
        // Cumulative times since the click: 1 s shows 2, 2.2 s shows 1 and 3.1 s shows Go!, with
        // the camera already at the origin.
        GameScene.Play(1);
        Assert.Equal("2", Text("StartingText"));
        GameScene.Play(1.2f);
        Assert.Equal("1", Text("StartingText"));
        GameScene.Play(0.9f);
        Assert.Equal("Go!", Text("StartingText"));
        Assert.True(Camera.main.transform.position == new Vector3(0, 0, -10));
        Assert.Equal(5, Camera.main.orthographicSize, 3);

        GameScene.Play(0.3f);
        Assert.Equal("Score: <#5de381>0", Text("ScoreText"));
        Assert.Equal("hearts_3", Sprite("HealthPanel"));
        Assert.Single(All("Enemy"));
        GameScene.Play(1);
        Assert.Null(GameObject.Find("StartingText"));
        // Spawn gaps of 2.95 s, then 2.9 s
        foreach ((float seconds, int enemies) in new[] { (1.75f, 1), (0.1f, 2), (2.8f, 2), (0.1f, 3) })
        {
            // Cumulative 6.15 s shows one enemy and 6.25 s two, so the second spawn falls between;
            // 9.05 s still shows two and 9.15 s three, putting the third 2.9 s after the second.
            GameScene.Play(seconds);
            Assert.Equal(enemies, All("Enemy").Length);
        }
    }

    [Fact]
    public void EnemyWalksItsPathGrowingAndCostsAHeartAtTheEnd()
    {
        StartPlaying();
        GameObject enemy = GameObject.Find("Enemy");
        SpriteRenderer renderer = enemy.GetComponent<SpriteRenderer>();
        Vector3 start = enemy.transform.position;
        string sprite = renderer.sprite.name;
        // Easy enemies use enemy1_ sprites; the first starts at 10 to 20 percent scale with a red
        // of about 0.4.
        Assert.StartsWith("enemy1_", sprite);
        Assert.InRange(enemy.transform.localScale.x, 0.1f, 0.2f);
        Assert.InRange(renderer.color.r, 0.37f, 0.42f);

        GameScene.Play(0.1f);
        Assert.NotEqual(sprite, renderer.sprite.name);
        Assert.True(Vector3.Distance(start, enemy.transform.position) > 0.1f);
        GameScene.Play(4);
        Assert.True(enemy.transform.localScale.x > 1);
        Assert.True(renderer.color.r > 0.6f);

        GameScene.Play(3);
        // The implicit bool of a destroyed object is false, so this checks that the enemy was
        // destroyed within 7.1 s after StartPlaying.
        Assert.False(enemy);
        Assert.Equal("hearts_2", Sprite("HealthPanel"));
        Assert.Equal("You have been buzzed", Text("WarningText"));
    }

    [Fact]
    public void ShotBubbleHomesInPopsTheEnemyAndScores()
    {
        StartPlaying();
        GameObject enemy = GameObject.Find("Enemy");
        Shoot(enemy);
        GameObject bubble = GameObject.Find("Bubble");
        // Right after the click frame the bubble is still at ShootLoc, having moved less than 0.1
        // units.
        Assert.True(Vector3.Distance(bubble.transform.position, GameObject.Find("ShootLoc").transform.position) < 0.1f);
        // Straight after the shot the icon Bubble20 still shows; 0.6 s later it is hidden, so one
        // shot takes away Bubble20.
        Assert.Equal("light_bubble_default_1", Sprite("Bubble20"));
        GameScene.Play(0.6f);
        Assert.Null(GameObject.Find("Bubble20"));
        // A few frames within reach of the enemy, then long frames, still score it once
        PlayWhile(() => bubble.GetComponent<SpriteRenderer>().sprite.name.StartsWith("bubble"));
        GameScene.Play(0.05f);
        for (int i = 0; i < 10; i++)
        {
            Engine.Step(0.1f);
        }
        Assert.False(enemy);
        Assert.False(bubble);
        Assert.Equal("Score: <#5de381>100", Text("ScoreText"));

        // With no enemy under the cursor the bubble flies toward the point for 5 s
        Input.mousePosition = new Vector3(1800, 1000);
        // With the camera at (0, 0) and size 5 a pixel is 10/1080 units, so pixel (1800, 1000) is
        // about world (7.78, 4.26), up and right of the weapon at (0, -4.2); hence both
        // coordinates grow.
        Click();
        bubble = GameObject.Find("Bubble");
        Vector3 from = bubble.transform.position;
        GameScene.Play(1);
        Assert.True(bubble.transform.position.x > from.x && bubble.transform.position.y > from.y);
        GameScene.Play(4);
        Assert.False(bubble);
        Assert.Equal("Score: <#5de381>100", Text("ScoreText"));
    }

    [Fact]
    public void SecondBubbleOnAPoppedEnemyScoresNothing()
    {
        StartPlaying();
        GameObject enemy = GameObject.Find("Enemy");
        Shoot(enemy);
        GameScene.Play(0.2f);
        // The second shot aims at where the enemy is 0.2 s later; its bubble must not score again
        // once the first has popped the enemy.
        Shoot(enemy);
        GameScene.Play(3.5f);
        Assert.False(enemy);
        Assert.Empty(All("Bubble"));
        Assert.Equal("Score: <#5de381>100", Text("ScoreText"));
    }

    [Fact]
    public void EmptyClipFiresNothingUntilReloaded()
    {
        StartPlaying();
        Input.mousePosition = new Vector3(960, 1000);
        // Each round is ten frames, the click frame and Play(0.15) rounded to nine, so twenty
        // shots take about 3.3 s and use up the 20 rounds that the Bubble icons show.
        for (int i = 0; i < 20; i++)
        {
            Click();
            GameScene.Play(0.15f);
        }
        // Counted just before the 21st click, so bubbles gone earlier do not matter.
        int bubbles = All("Bubble").Length;
        Click();
        Assert.Equal("Requires reload!", Text("Text"));
        Assert.Equal("YOU HAVE NO BULLETS", Text("WarningText"));
        Assert.Equal(bubbles, All("Bubble").Length);

        RightClick();
        Assert.Equal("Reloading...", Text("Text"));
        // Two seconds of reload refill every icon and clear the clip text.
        GameScene.Play(2);
        Assert.Equal("", Text("Text"));
        Assert.All(Enumerable.Range(1, 20), i => Assert.NotNull(GameObject.Find($"Bubble{i}")));
        Click();
        GameScene.Play(0.6f);
        Assert.Null(GameObject.Find("Bubble20"));
    }

    [Fact]
    public void LongHoldFiresAHeavyBubbleOnlyWhileOneIsStored()
    {
        // Re-seeding here replaces the constructor's seed 1; seed 11 makes the first spawn a hard
        // enemy, with enemy2_ sprites.
        Random.InitState(11);
        StartPlaying();
        GameObject hard = GameObject.Find("Enemy");
        Assert.StartsWith("enemy2_", hard.GetComponent<SpriteRenderer>().sprite.name);
        Shoot(hard);
        GameScene.Play(3);
        // One pop of this enemy gives 200 and leaves a stored HeavyBubble on screen.
        Assert.Equal("Score: <#5de381>200", Text("ScoreText"));
        Assert.Single(All("HeavyBubble"));

        GameScene.Play(3);
        int enemies = All("Enemy").Length;
        Assert.Equal(2, enemies);
        GameObject bubble = HoldAndRelease();
        // A red of exactly 0.55 marks the heavy shot; without a stored HeavyBubble the same hold
        // gives red 1.
        Assert.Equal(0.55f, bubble.GetComponent<SpriteRenderer>().color.r);
        Assert.Empty(All("HeavyBubble"));
        // Plays until the bubble is destroyed; by then both enemies have popped, 200 more in all.
        PlayWhile(() => bubble);
        Assert.Empty(All("Enemy"));
        Assert.Equal("Score: <#5de381>400", Text("ScoreText"));

        // With none stored, the same hold pops only the enemy it hits
        GameScene.Play(3.5f);
        // Last and Find pick from opposite ends of the same scene order, so with two enemies other
        // is not the one HoldAndRelease aims at.
        GameObject other = All("Enemy").Last();
        bubble = HoldAndRelease();
        Assert.Equal(1, bubble.GetComponent<SpriteRenderer>().color.r);
        PlayWhile(() => bubble);
        Assert.True(other);
        Assert.Equal("Score: <#5de381>500", Text("ScoreText"));
    }

    [Fact]
    public void LosingTheLastHeartEndsTheGameAndKeepsTheRecord()
    {
        StartPlaying();
        Shoot(GameObject.Find("Enemy"));
        // 13 s more lets two enemies reach the end of their paths: hearts drop from 3 to 1.
        GameScene.Play(13);
        Assert.Equal("hearts_1", Sprite("HealthPanel"));

        // The third enemy to get through ends the game: the menu returns with the record set to
        // the 100 scored and the camera back at its menu pose.
        GameScene.Play(3);
        Assert.NotNull(GameObject.Find("MenuPanel"));
        Assert.Equal("Record: <color=#00FF00>100", Text("RecordText"));
        Assert.True(Camera.main.transform.position == new Vector3(-4.8f, -5.9f, -10));
        Assert.Null(GameObject.Find("HealthPanel"));
        // Enemies still walking are gone within 5 s of the game ending.
        GameScene.Play(5);
        Assert.Empty(All("Enemy"));

        // The menu is back as at start-up, and so is the next game
        string sprite = Sprite("MainMenu");
        GameScene.Play(0.1f);
        Assert.NotEqual(sprite, Sprite("MainMenu"));
        Assert.Equal(0.63f, GameObject.Find("MenuPanelBackground").GetComponent<Image>().color.a);
        // A second game starts with a full clip and a score of 0, so ending a game resets both.
        StartPlaying();
        Assert.All(Enumerable.Range(1, 20), i => Assert.NotNull(GameObject.Find($"Bubble{i}")));
        Assert.Equal("Score: <#5de381>0", Text("ScoreText"));
    }

    [Fact]
    public void DebugTextFollowsTheGame()
    {
        StartPlaying();
        // The spawn interval shown matches the first 2.95 s gap.
        Assert.Contains("Spawn Speed: <color=yellow>2.95</color>", Text("DebugText"));
        Assert.Contains("Health: <color=red>3</color>", Text("DebugText"));
        Assert.Contains("Bullets: <color=yellow>20/20</color>", Text("DebugText"));
        Click();
        // Six frames after one shot the clip count reads 19.
        GameScene.Play(0.1f);
        Assert.Contains("Bullets: <color=yellow>19/20</color>", Text("DebugText"));
    }

    [Fact]
    public void WarningRisesFadesAndIsRemoved()
    {
        StartPlaying();
        RightClick();
        // The prefab was taken out of the scene, so the object found by this name is a copy made
        // for the reload.
        GameObject warning = GameObject.Find("WarningText");
        TMP_Text text = warning.GetComponent<TMP_Text>();
        Assert.Equal("<color=#FFFFFF>Reloading...", text.text);
        GameScene.Play(1);
        // After 1 s it has risen to a local y near -100 and faded to an alpha between 0.8 and 0.9;
        // 7 s in, it has been destroyed.
        Assert.InRange(warning.transform.localPosition.y, -110, -90);
        Assert.InRange(text.color.a, 0.8f, 0.9f);
        GameScene.Play(6);
        Assert.False(warning);
    }
}
