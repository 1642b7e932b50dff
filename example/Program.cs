// The host: plays Unity's part for the game. It loads the scene, then reads typed commands, one a
// line, until its input ends or the game quits (README.md lists them).
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
GameManager game = GameScene.Build();

// Each button the player can click: the object that shows it, and its onClick
Dictionary<string, (string Name, Action OnClick)> buttons = new Dictionary<string, (string, Action)>
{
    ["start"] = ("Start", game.ClickButtonStart),
    ["credits"] = ("Credits", game.ClickButtonCredits),
    ["back"] = ("BackButton", game.ClickButtonBack),
    ["quit"] = ("Quit", game.ClickButtonQuit),
};

string line;
while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string command = words.Length > 0 ? words[0] : "";
    if (command == "click" && words.Length == 2 && buttons.TryGetValue(words[1], out var button))
    {
        if (GameObject.Find(button.Name) == null)
        {
            Console.WriteLine($"{words[1]} is not shown");
        }
        else
        {
            button.OnClick();
        }
    }
    else if (command == "mouse" && words.Length == 3)
    {
        Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]));
    }
    else if ((command == "press" || command == "release") && words.Length == 2 && words[1] is "left" or "right")
    {
        Input.SetMouseButton(words[1] == "left" ? 0 : 1, command == "press");
    }
    else if (command == "wait" && words.Length == 2)
    {
        GameScene.Play(float.Parse(words[1]));
    }
    else if (command == "show")
    {
        Show();
    }
    else if (command != "")
    {
        Console.WriteLine($"unknown command: {line}");
    }
}

// What the screen shows: the camera, then each active object
static void Show()
{
    Camera camera = Camera.main;
    Console.WriteLine($"camera at {camera.transform.position}, size {camera.orthographicSize:0.##}");
    foreach (GameObject obj in Engine.ActiveObjects())
    {
        string shown = obj.name;
        if (obj.TryGetComponent(out TMP_Text text))
        {
            shown += $", text \"{text.text.Replace("\n", " | ")}\", {Colour(text.color)}";
        }
        if (obj.TryGetComponent(out Image image))
        {
            shown += $", sprite {image.sprite?.name ?? "none"}, {Colour(image.color)}";
        }
        if (obj.TryGetComponent(out SpriteRenderer renderer))
        {
            // A sprite stands in the world: its screen pixel is where to aim
            Vector3 pixel = camera.WorldToScreenPoint(obj.transform.position);
            shown += $", sprite {renderer.sprite?.name ?? "none"}, {Colour(renderer.color)}, pixel {pixel.x:0} {pixel.y:0}";
        }
        Console.WriteLine($"{shown}, at {obj.transform.position}, scale {obj.transform.localScale.x:0.##}");
    }
}

static string Colour(Color color) => $"colour {color.r:0.##} {color.g:0.##} {color.b:0.##} alpha {color.a:0.##}";
