using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The game's scene as Unity would load it: the objects that the scripts look up, the prefabs and
// sprites given to GameManager, and frames played at 60 a second.
public static class GameScene
{
    public const float FrameTime = 1f / 60;

    // Each path runs from its spawn position through its waypoints, inside the playing view
    private static readonly Vector3[][] _paths =
    {
        new[] { new Vector3(-7, 4), new Vector3(-2, 3), new Vector3(-5, 0), new Vector3(-1, -2) },
        new[] { new Vector3(7, 4), new Vector3(2, 3), new Vector3(5, 0), new Vector3(1, -2) },
    };

    // Loads the scene and plays its first frame, in which GameManager starts
    public static GameManager Build()
    {
        Engine.NewScene();
        Add("Main Camera", null, 0, 0, typeof(Camera)).localPosition.z = -10;

        Transform canvas = Add("Canvas", null, 0, 0, typeof(Canvas));
        Add("CreditsPanel", canvas);
        Add("HealthPanel", canvas, 0, 0, typeof(Image));
        Add("BackButton", canvas);
        Add("DebugText", canvas, 0, 0, typeof(TMP_Text));
        Transform menu = Add("MenuPanel", canvas);
        Add("RecordText", menu, 0, 0, typeof(TMP_Text)).GetComponent<TMP_Text>().text = "Record: <color=#00FF00>0";
        Add("Start", menu);
        Add("Credits", menu);
        Add("Quit", menu);
        Transform bullets = Add("Bullets", canvas);
        Add("Text", bullets, 0, 0, typeof(TMP_Text));
        for (int i = 1; i <= 20; i++)
        {
            Add($"Bubble{i}", bullets, 30 * i, 0, typeof(Image));
        }
        Add("ScoreText", canvas, 0, 0, typeof(TMP_Text));
        Add("MainMenu", canvas, 0, 0, typeof(Image));
        Add("MainMenu2", canvas, 0, 0, typeof(Image));
        Add("StartingText", canvas, 0, 0, typeof(TMP_Text));
        Add("MenuPanelBackground", canvas, 0, 0, typeof(Image)).GetComponent<Image>().color = new Color(0, 0, 0, 0.63f);
        Add("CreditsImage", null, -14.6f, 2.2f, typeof(SpriteRenderer));

        Transform weapon = Add("Weapon", null, 0, -4.2f);
        Add("ShootLoc", weapon, 0, 0.6f);
        Add("HeavyBubblesLocations", weapon, -3, -0.2f);

        Transform spawns = Add("SpawnPositions", null);
        for (int i = 0; i < _paths.Length; i++)
        {
            Transform path = Add($"Path{i + 1}", spawns);
            path.position = _paths[i][0];
            for (int j = 1; j < _paths[i].Length; j++)
            {
                Add($"Point{j}", path).position = _paths[i][j];
            }
        }

        GameObject enemy = new GameObject("Enemy", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(EnemyBehavior));
        enemy.GetComponent<CircleCollider2D>().radius = 1;

        GameManager game = Add("GameManager", null, 0, 0, typeof(GameManager)).GetComponent<GameManager>();
        Serialize(game, "bubblePrefab", new GameObject("Bubble", typeof(SpriteRenderer), typeof(BubbleBehavior)));
        Serialize(game, "enemyPrefab", enemy);
        Serialize(game, "heavyPrefab", new GameObject("HeavyBubble", typeof(SpriteRenderer)));
        Serialize(game, "textFap", new GameObject("WarningText", typeof(RectTransform), typeof(TMP_Text), typeof(WarningLogic)));
        for (int i = 1; i <= 3; i++)
        {
            Serialize(game, $"healthImage{i}", new Sprite { name = $"hearts_{i}" });
        }

        Engine.Step(FrameTime);
        return game;
    }

    // Plays the game for that many seconds, or until it quits
    public static void Play(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / FrameTime) && !Engine.QuitRequested; i++)
        {
            Engine.Step(FrameTime);
        }
    }

    private static Transform Add(string name, Transform parent, float x = 0, float y = 0, params Type[] components)
    {
        Transform transform = new GameObject(name, components).transform;
        transform.parent = parent;
        transform.localPosition = new Vector3(x, y);
        return transform;
    }

    // A serialized field, as the scene gives it; a prefab is taken out of the scene
    private static void Serialize(GameManager game, string field, object value)
    {
        typeof(GameManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(game, value is GameObject prefab ? Engine.MakePrefab(prefab) : value);
    }
}
