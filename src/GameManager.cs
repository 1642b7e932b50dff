/*
 * Runs a bubble-shooting game as one state machine: Loading, then Waiting for the menu and
 * credits, then Starting for the countdown, then Playing. Start finds the scene UI by name, reads
 * enemy spawn paths from the SpawnPositions hierarchy, loads sprite frames from Resources, and
 * calls SetupMainMenu, which also resets everything after a game over. During play, Update turns
 * mouse input into bubble shots, reloads and heavy shots, while the SpawnEnemies coroutine creates
 * enemies that report back through EnemyReachedEnd, ShotEnemyDown and RemoveEnemy. Losing the last
 * health point calls StopGame and then RestartGame, which returns to the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{

    /// <summary>
    /// bubblePrefab is fired from ShootLoc on each shot, enemyPrefab is spawned at a path start,
    /// and heavyPrefab is placed near HeavyBubblesLocations as an icon for a stored heavy shot.
    /// </summary>
    [SerializeField] private GameObject bubblePrefab;
    [SerializeField] private GameObject enemyPrefab;
    [SerializeField] private GameObject heavyPrefab;
    
    /// <summary>
    /// UpdateHealthPanel picks one of these by _health: 1 and 2 map directly, and any other value
    /// shows healthImage3.
    /// </summary>
    [SerializeField] Sprite healthImage3;
    [SerializeField] Sprite healthImage2;
    [SerializeField] Sprite healthImage1;
    
    /// <summary>
    /// SpawnWarning creates this under the canvas and sets its RectTransform, TMP_Text and
    /// WarningLogic when each component is present.
    /// </summary>
    [SerializeField] private GameObject textFap;
    
    private int _points = 0;
    private int _record = 0;
    private Vector3 _screenSize;
    private Transform _shootLoc;
    private Transform _heavyBulletsLoc;
    private Camera _mainCamera;
    /// <summary>
    /// Shot cooldown in seconds. It only counts down in Playing frames, and each shot sets it to
    /// 0.15, so shots are at least 0.15 s apart.
    /// </summary>
    private float _shootSpeed = 0f;
    /// <summary>
    /// Bullets left in the clip. TakeAwayBullet relies on this being already decremented to find
    /// the spent icon.
    /// </summary>
    private int _bullets = 0;
    /// <summary>
    /// Also the number of Bubble1..BubbleN icons that RefillBullets expects under the Bullets
    /// panel.
    /// </summary>
    private int _maxBullets = 20;
    /// <summary>
    /// While true, Update ignores all input; Reloading sets it for two seconds.
    /// </summary>
    private bool _reloading = false;
    private int _health = 3;
    
    /// <summary>
    /// Keys are spawn world positions and values are that spawn's waypoints in hierarchy order. Two
    /// spawns at the same position would make Dictionary.Add throw in Start.
    /// </summary>
    private Dictionary<Vector3, List<Vector3>> _paths = new Dictionary<Vector3, List<Vector3>>();

    public enum EnemyType
    {
        EASY, HARD
    }

    /// <summary>
    /// Menu view; ShowCredits and RunAwayFromCredits tween between this and the credits view, and
    /// StartGame tweens from it to (0,0,-10) at size 5.
    /// </summary>
    private Vector3 _startCameraPosition = new Vector3(-4.8f, -5.9f, -10f);
    private float _startCameraSize = 12f;

    private Vector3 _creditsCameraPosition = new Vector3(-14.6f, 2.2f, -10f);
    private float _creditsCameraSize = 3.3f;

    private GameObject _bubble;

    private Canvas _canvas;
    private Transform _bulletsPanel;
    private TMP_Text _reloadTMP;
    private TMP_Text _scoreTMP;

    /// <summary>
    /// Update only acts in Playing, and both menu bubble loops end once Playing is reached.
    /// </summary>
    public enum GameState
    {
        Loading, Waiting, Starting, Playing
    }
    
    private GameState _gameState = GameState.Loading;

    /// <summary>
    /// Seconds between spawns. It starts at 3 and falls by 0.05 after each spawn while above 0.5,
    /// so the first gap is 2.95 s and it bottoms out near 0.5 after about fifty spawns.
    /// </summary>
    private float _spawnSpeed = 3f;

    /// <summary>
    /// Seconds the left button has been held; it is cleared whenever the button is up and after
    /// each shot.
    /// </summary>
    private float _holdTime = 0f;

    private Sprite _lightBubbleSprite;
    private Sprite _heavyBubbleSprite;
    /// <summary>
    /// Seven frames: frame 0 doubles as the full-bullet icon, and the whole list plays when a
    /// bullet is spent and is passed to each bubble.
    /// </summary>
    private List<Sprite> _bubblePopAnimation;
    private List<Sprite> _bubbleIdleAnimation;
    
    private List<Sprite> _mainScreenBubbles;
    private List<Sprite> _mainScreenBubbles2;

    private List<Sprite> _enemy1IdleAnimations;
    private List<Sprite> _enemy2IdleAnimations;

    private IEnumerator _mainScreenBubblesRoutine1;
    private IEnumerator _mainScreenBubblesRoutine2;

    private TMP_Text _debugTMP;
    /// <summary>
    /// One iterator created in Start, started by StartGame and stopped by StopGame through the same
    /// instance.
    /// </summary>
    private IEnumerator _spawnEnemies;
    private List<GameObject> _enemies;
    private TMP_Text _recordTMP;
    /// <summary>
    /// Heavy shots earned from hard enemies, one icon each; its Count is the number of heavy shots
    /// available and the last added is used first.
    /// </summary>
    private List<GameObject> _heavyBulletsList;
    private SpriteRenderer _creditsSprite;
    private Image _healthPanel;
    private GameObject _creditsPanel;


    /// <summary>
    /// Returns the list loaded in Start, so it is null if called before Start has run.
    /// </summary>
    public List<Sprite> GetEnemy1IdleAnimations()
    {
        return _enemy1IdleAnimations;
    }
    
    public List<Sprite> GetEnemy2IdleAnimations()
    {
        return _enemy2IdleAnimations;
    }

    /// <summary>
    /// Drops an enemy from tracking so StopGame and heavy shots skip it; an object not in the list
    /// is ignored by List.Remove.
    /// </summary>
    public void RemoveEnemy(GameObject enemyToRemove)
    {
        _enemies.Remove(enemyToRemove);
    }

    // Start is called before the first frame update
    void Start()
    {

        // Every lookup here is by name; a renamed or missing object throws a
        // NullReferenceException. All of these must be cached before SetupMainMenu runs below.
        _canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        _creditsPanel = _canvas.transform.Find("CreditsPanel").gameObject;
        _healthPanel = _canvas.transform.Find("HealthPanel").GetComponent<Image>();
        _creditsSprite = GameObject.Find("CreditsImage").GetComponent<SpriteRenderer>();
        // The back button stays hidden until ShowCredits finishes.
        _canvas.transform.Find("BackButton").gameObject.SetActive(false);
        
        
        _debugTMP = _canvas.transform.Find("DebugText").GetComponent<TMP_Text>();
        _recordTMP = _canvas.transform.Find("MenuPanel").Find("RecordText").GetComponent<TMP_Text>();
        _bulletsPanel = _canvas.transform.Find("Bullets");
        _reloadTMP = _bulletsPanel.Find("Text").GetComponent<TMP_Text>();

        _scoreTMP = _canvas.transform.Find("ScoreText").GetComponent<TMP_Text>();
        _scoreTMP.text = "Score: <#5de381>0";

        _mainCamera = Camera.main;
        
        GameObject weapon = GameObject.Find("Weapon");
        _shootLoc = weapon.transform.Find("ShootLoc");
        _heavyBulletsLoc = weapon.transform.Find("HeavyBubblesLocations");
        _screenSize = new Vector3(Screen.width / 2, Screen.height / 2);

        // Creating the iterator does not run it; its body first runs when StartGame starts it.
        _spawnEnemies = SpawnEnemies();

        // get spawns paths

        GameObject spawns = GameObject.Find("SpawnPositions");
        // Each direct child of SpawnPositions is one spawn point, and its own children are that
        // path's waypoints.
        foreach (Transform child in spawns.transform)
        {
            List<Vector3> points = new List<Vector3>();
            
            foreach (Transform point in child)
            {
                points.Add(point.position);
            }
            
            _paths.Add(child.position, points);
        }
        
        // Only the captured world positions are kept, so the marker objects are no longer needed.
        Destroy(spawns);

        // get assets

        _bubblePopAnimation = new List<Sprite>();
        // Loads light_bubble_default_1 through _7. Resources.Load gives null for a missing asset,
        // and that null would end up in the frame list.
        for (int i = 1; i < 8; i++)
        {
            _bubblePopAnimation.Add(Resources.Load<Sprite>($"Sprites/Bubbles/light_bubble_default_{i}"));
        }

        _bubbleIdleAnimation = new List<Sprite>();
        for (int i = 1; i <= 11; i++)
        {
            _bubbleIdleAnimation.Add(Resources.Load<Sprite>($"Sprites/Bubble1Anim/bubble_{i}"));
        }

        _enemy1IdleAnimations = new List<Sprite>();
        for (int i = 1; i<= 8; i++)
        {
            _enemy1IdleAnimations.Add(Resources.Load<Sprite>($"Sprites/Enemy1/enemy1_{i}"));
        }
        _enemy2IdleAnimations = new List<Sprite>();
        for (int i = 1; i<= 8; i++)
        {
            _enemy2IdleAnimations.Add(Resources.Load<Sprite>($"Sprites/Enemy2/enemy2_{i}"));
        }
        _mainScreenBubbles = new List<Sprite>();
        for (int i = 1; i <= 5; i++)
        {
            _mainScreenBubbles.Add(Resources.Load<Sprite>($"Sprites/MainMenu/screen_{i}"));
        }
        _mainScreenBubbles2 = new List<Sprite>();
        for (int i = 1; i <= 5; i++)
        {
            _mainScreenBubbles2.Add(Resources.Load<Sprite>($"Sprites/MainMenu2/bubble_{i}"));
        }
        _heavyBubbleSprite = Resources.Load<Sprite>("Sprites/Bubbles/heavyBubble");

        // Runs after all assets load, because the menu loops read _mainScreenBubbles immediately.
        SetupMainMenu();
        StartCoroutine(UpdateDebugText());
    }

    /// <summary>
    /// Resets the game to the menu at startup and after a game over. It clears heavy icons, health,
    /// score and the clip, puts the camera back at the menu view, sets Waiting, and restarts the
    /// menu animations.
    /// </summary>
    private void SetupMainMenu()
    {
        if (_heavyBulletsList != null && _heavyBulletsList.Count > 0)
        {
            foreach (GameObject bullet in _heavyBulletsList)
            {
                Destroy(bullet);
            }
        }

        _heavyBulletsList = new List<GameObject>();
        _creditsPanel.SetActive(false);
        _canvas.transform.Find("Bullets").gameObject.SetActive(false);
        _creditsSprite.color = new Color(1, 1, 1, 0);

        Image mainMenuImage = _canvas.transform.Find("MainMenu").GetComponent<Image>();
        Image mainMenuImage2 = _canvas.transform.Find("MainMenu2").GetComponent<Image>();
        // The 0.231 alpha matches the 0.23 that the StartGame and credits tweens fade from and to.
        Color targetColor = new Color(1, 0.795f, 0.984f, 0.231f);
        mainMenuImage.color = targetColor;
        mainMenuImage2.color = targetColor;
        _canvas.transform.Find("MenuPanelBackground").GetComponent<Image>().color = new Color(0, 0, 0, 0.63f);
        
        _canvas.transform.Find("MenuPanel").gameObject.SetActive(true);

        _spawnSpeed = 3;
        _health = 3;
        // State is Loading or Waiting here, so this call hides the health panel.
        UpdateHealthPanel();
        
        // score
        
        _points = 0;
        UpdatePointsText();
        RefillBullets();
        
        _scoreTMP.gameObject.SetActive(false);
        _canvas.transform.Find("StartingText").gameObject.SetActive(false);
            
        // camera

        _mainCamera.orthographicSize = _startCameraSize;
        _mainCamera.transform.position = _startCameraPosition;

        // other

        _reloadTMP.text = "";
        // Must be set before the menu loops start, since they stop immediately while the state is
        // Playing.
        _gameState = GameState.Waiting;

        // Each iterator instance can run only once and ends when play starts, so each menu gets
        // new ones.
        _mainScreenBubblesRoutine1 = PlayingBubbles();
        _mainScreenBubblesRoutine2 = PlayingBubbles2();
        StartCoroutine(_mainScreenBubblesRoutine1);
        StartCoroutine(_mainScreenBubblesRoutine2);
        _enemies = new List<GameObject>();
    }

    /// <summary>
    /// Hides the panel outside Playing. Otherwise it maps health to a sprite: 2 shows healthImage2,
    /// and 3, 0 or any value other than 1 and 2 shows healthImage3.
    /// </summary>
    private void UpdateHealthPanel()
    {
        if (_gameState != GameState.Playing)
        {
            _healthPanel.gameObject.SetActive(false);
            return;
        }
        _healthPanel.gameObject.SetActive(true);
        Sprite sprite = healthImage3;
        switch (_health)
        {
            case 1:
                sprite = healthImage1;
                break;
            case 2:
                sprite = healthImage2;
                break;
            default:
                sprite = healthImage3;
                break;
        }
        _healthPanel.sprite = sprite;
    }

    private void UpdateRecordText()
    {
        // N0 with the invariant culture groups thousands with commas, so a record of 12500 shows
        // as 12,500.
        _recordTMP.text = "Record: <color=#00FF00>" + FormattableString.Invariant($"{_record:N0}");
    }

    /// <summary>
    /// Ends a run: it destroys tracked enemies that still exist, stops spawning and keeps the
    /// higher of the score and the record. The Unity null check skips enemies already destroyed
    /// elsewhere.
    /// </summary>
    private void StopGame()
    {
        // destroy all enemies
        foreach (GameObject enemy in _enemies)
        {
            if (enemy)
            {
                Destroy(enemy);
            }
        }

        _enemies = new List<GameObject>();
        
        _gameState = GameState.Waiting;
        StopCoroutine(_spawnEnemies);

        if (_points > _record)
        {
            _record = _points;
        }

        UpdateRecordText();
    }

    /// <summary>
    /// Calls UpdateHealthPanel after SetupMainMenu has set Waiting, so the panel is hidden.
    /// </summary>
    private void RestartGame()
    {
        SetupMainMenu();
        UpdateHealthPanel();
    }

    /// <summary>
    /// Refreshes the debug overlay ten times a second for the life of this component.
    /// </summary>
    private IEnumerator UpdateDebugText()
    {
        while (true)
        {
            var t = "<b>Debug:</b><size=20>";
            t += $"\nSpawn Speed: <color=yellow>{_spawnSpeed}</color>";
            t += $"\nHealth: <color=red>{_health}</color>";
            t += $"\nHold time: <color=green>{_holdTime}</color>";
            t += $"\nBullets: <color=yellow>{_bullets}/{_maxBullets}</color>";
            _debugTMP.text = t;
            
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Cycles the five MainMenu frames every 0.1 s. The state is only checked between frames, so
    /// the loop ends within one wait after play begins; for example, count goes 4 to 5, equals
    /// Count, and wraps to 0.
    /// </summary>
    private IEnumerator PlayingBubbles()
    {
        Image image = _canvas.transform.Find("MainMenu").GetComponent<Image>();
        int count = 0;
        while (_gameState != GameState.Playing)
        {
            image.sprite = _mainScreenBubbles[count];
            yield return new WaitForSeconds(0.1f);
            count++;
            if (count == _mainScreenBubbles.Count)
            {
                count = 0;
            }
        }
    }

    /// <summary>
    /// Same loop for the second layer at 0.15 s per frame, so the two layers drift out of step.
    /// </summary>
    private IEnumerator PlayingBubbles2()
    {
        Image image = _canvas.transform.Find("MainMenu2").GetComponent<Image>();
        int count = 0;
        while (_gameState != GameState.Playing)
        {
            image.sprite = _mainScreenBubbles2[count];
            yield return new WaitForSeconds(0.15f);
            count++;
            if (count == _mainScreenBubbles2.Count)
            {
                count = 0;
            }
        }
    }

    public void ClickButtonStart()
    {
        _canvas.transform.Find("MenuPanel").gameObject.SetActive(false);
        StartCoroutine(StartGame());
        
    }

    public void ClickButtonQuit()
    {
        Application.Quit();
    }

    public void ClickButtonCredits()
    {
        StartCoroutine(ShowCredits());
    }

    /// <summary>
    /// The button is hidden first so it cannot start a second return tween while one is running.
    /// </summary>
    public void ClickButtonBack()
    {
        _canvas.transform.Find("BackButton").gameObject.SetActive(false);
        StartCoroutine(RunAwayFromCredits());
    }

    /// <summary>
    /// Reverses ShowCredits. progress grows by deltaTime/3, so the tween takes about three seconds;
    /// Mathf.Lerp clamps at 1, so the camera lands exactly on the menu position and the equality
    /// check ends the loop on the following frame.
    /// </summary>
    private IEnumerator RunAwayFromCredits()
    {
        _creditsPanel.SetActive(false);
        
        Image bubblesImage = _canvas.transform.Find("MainMenu").GetComponent<Image>();
        Image bubblesImage2 = _canvas.transform.Find("MainMenu2").GetComponent<Image>();
        Image imageBg = _canvas.transform.Find("MenuPanelBackground").GetComponent<Image>();


        float progress = 0;
        while (true)
            {
                if (_mainCamera.transform.position == _startCameraPosition)
                    break;

                var x = Mathf.Lerp(_creditsCameraPosition.x, _startCameraPosition.x, progress);
                var y = Mathf.Lerp(_creditsCameraPosition.y, _startCameraPosition.y, progress);

                // The z stays at -10 to match both presets; otherwise the position check could
                // never succeed.
                _mainCamera.transform.position = new Vector3(x, y, -10);
                
                var size = Mathf.Lerp(_creditsCameraSize, _startCameraSize, progress);
                _mainCamera.orthographicSize = size;
                
                var opacity = Mathf.Lerp(0, 0.23f, progress);
                bubblesImage.color = new Color(1, 0.795f, 0.984f, opacity);
                bubblesImage2.color = new Color(1, 1, 1, opacity);
                
                var backgroundOpacity = Mathf.Lerp(0f, 0.63f, progress);
                imageBg.color = new Color(0, 0, 0, backgroundOpacity);

                var opacityCredits = Mathf.Lerp(1f, 0f, progress);
                _creditsSprite.color = new Color(1, 1, 1, opacityCredits);

                // At 60 fps this adds about 0.0056 per frame, or roughly 180 frames from 0 to 1.
                progress += (Time.deltaTime / 3);

                yield return null;
            }
        
        _canvas.transform.Find("MenuPanel").gameObject.SetActive(true);
        _creditsSprite.color = new Color(1, 1, 1, 0);
    }

    /// <summary>
    /// Hides the menu, then over about three seconds moves and zooms the camera to the credits view
    /// while the menu layers fade out and the credits sprite fades in. The credits panel and back
    /// button appear only after the camera arrives.
    /// </summary>
    private IEnumerator ShowCredits()
    {
        
        _canvas.transform.Find("MenuPanel").gameObject.SetActive(false);
        
        Image bubblesImage = _canvas.transform.Find("MainMenu").GetComponent<Image>();
        Image bubblesImage2 = _canvas.transform.Find("MainMenu2").GetComponent<Image>();
        Image imageBg = _canvas.transform.Find("MenuPanelBackground").GetComponent<Image>();


        float progress = 0;
        while (true)
        {
            if (_mainCamera.transform.position == _creditsCameraPosition)
                break;

            var x = Mathf.Lerp(_startCameraPosition.x, _creditsCameraPosition.x, progress);
            var y = Mathf.Lerp(_startCameraPosition.y, _creditsCameraPosition.y, progress);

            _mainCamera.transform.position = new Vector3(x, y, -10);
            
            var size = Mathf.Lerp(_startCameraSize, _creditsCameraSize, progress);
            _mainCamera.orthographicSize = size;
            
            var opacity = Mathf.Lerp(0.23f, 0f, progress);
            bubblesImage.color = new Color(1, 0.795f, 0.984f, opacity);
            bubblesImage2.color = new Color(1, 1, 1, opacity);
            
            var backgroundOpacity = Mathf.Lerp(0.63f, 0f, progress);
            imageBg.color = new Color(0, 0, 0, backgroundOpacity);

            var opacityCredits = Mathf.Lerp(0f, 1f, progress);
            _creditsSprite.color = new Color(1, 1, 1, opacityCredits);

            progress += (Time.deltaTime / 3);

            yield return null;
        }
        _creditsPanel.SetActive(true);
        _canvas.transform.Find("BackButton").gameObject.SetActive(true);
        
        _creditsSprite.color = new Color(1, 1, 1, 1);
    }

    /// <summary>
    /// Runs the countdown and then starts play. Over about three seconds the camera zooms from the
    /// menu view to the origin at size 5 and the menu layers fade out. The text shows 2 once
    /// progress passes 0.3 (about 0.9 s) and 1 once it passes 0.7 (about 2.1 s).
    /// </summary>
    private IEnumerator StartGame()
    {
        _canvas.transform.Find("Bullets").gameObject.SetActive(true);
        
        TMP_Text startingTMP = _canvas.transform.Find("StartingText").GetComponent<TMP_Text>();
        startingTMP.gameObject.SetActive(true);

        
        // Starting blocks Update input but keeps the menu bubble loops running until Playing is
        // set below.
        _gameState = GameState.Starting;
        
        float progress = 0;
        string startingText = "3";
        
        Image bubblesImage = _canvas.transform.Find("MainMenu").GetComponent<Image>();
        Image bubblesImage2 = _canvas.transform.Find("MainMenu2").GetComponent<Image>();
        Image imageBg = _canvas.transform.Find("MenuPanelBackground").GetComponent<Image>();
        
        while (true)
        {
            if (_mainCamera.transform.position == new Vector3(0, 0, -10))
                break;

            if (progress > 0.3f)
            {
                startingText = "2";
            }

            if (progress > 0.7f)
            {
                startingText = "1";
            }
            
            startingTMP.text = startingText;

            var x = Mathf.Lerp(_startCameraPosition.x, 0, progress);
            var y = Mathf.Lerp(_startCameraPosition.y, 0, progress);
            var targetOpacity = Mathf.Lerp(0.23f, 0f, progress);
            bubblesImage.color = new Color(1, 0.795f, 0.984f, targetOpacity);
            bubblesImage2.color = new Color(1, 1, 1, targetOpacity);
            var backgroundOpacity = Mathf.Lerp(0.63f, 0f, progress);
            imageBg.color = new Color(0, 0, 0, backgroundOpacity);
            
            _mainCamera.transform.position = new Vector3(x, y, -10);
            
            var size = Mathf.Lerp(_startCameraSize, 5, progress);
            _mainCamera.orthographicSize = size;

            progress += (Time.deltaTime / 3);
            
            yield return null;
        }

        startingTMP.text = "Go!";
        yield return new WaitForSeconds(0.25f);
        
        // From here Update accepts input, the menu loops end and the health panel becomes visible.
        _gameState = GameState.Playing;
        UpdateHealthPanel();
        _mainCamera.orthographicSize = 5f;
        _scoreTMP.gameObject.SetActive(true);

        // The spawn loop spawns before its first wait, so the first enemy appears immediately.
        StartCoroutine(_spawnEnemies);

        // Fades the "Go!" text by one alpha unit per second, so it disappears after about a
        // second.
        float opacity = 1f;

        while (true)
        {
            if (opacity <= 0)
            {
                startingTMP.gameObject.SetActive(false);
                break;
            }

            startingTMP.color = new Color(0, 0, 0, opacity);
            opacity -= Time.deltaTime;

            yield return null;
        }
    }
    /// <summary>
    /// Spawns one enemy, then shortens the interval before waiting. Traced from 3: spawn, interval
    /// 2.95, wait; spawn, interval 2.9, wait; and so on down to the floor.
    /// </summary>
    private IEnumerator SpawnEnemies()
    {
        while (true)
        {
            SpawnEnemy();
            
            if (_spawnSpeed > 0.5f)
            {
                _spawnSpeed -= 0.05f;
            }
            
            yield return new WaitForSeconds(_spawnSpeed);
        }
    }

    /// <summary>
    /// x and y set localPosition under the canvas transform. aliveSpeed is passed to
    /// WarningLogic.Setup.
    /// </summary>
    private void SpawnWarning(string text, float x = 0, float y = 0, float aliveSpeed = 1)
    {
        GameObject pop = Instantiate(textFap, Vector3.zero, Quaternion.identity, _canvas.transform);
        if (pop.TryGetComponent(out RectTransform rectTransform))
        {
            rectTransform.localPosition = new Vector3(x, y);
        }

        if (pop.TryGetComponent(out TMP_Text tmp))
        {
            tmp.text = text;
        }

        if (pop.TryGetComponent(out WarningLogic warning))
        {
            warning.Setup(aliveSpeed);
        }
    }

    /// <summary>
    /// Called after _bullets has been decremented, so _bullets + 1 names the spent icon: 20 bullets
    /// drop to 19 and Bubble20 pops. The pop plays seven frames at 0.08 s, about 0.56 s, and then
    /// the icon is hidden.
    /// </summary>
    private IEnumerator TakeAwayBullet()
    {
        Transform bullet = _bulletsPanel.Find($"Bubble{_bullets + 1}");
        if (bullet.TryGetComponent(out Image image))
        {
            int count = 0;
            do
            {
                image.sprite = _bubblePopAnimation[count];
                yield return new WaitForSeconds(0.08f);
                count++;
            } while (count != _bubblePopAnimation.Count);
        }
        bullet.gameObject.SetActive(false);
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so index always names an existing key. The
    /// keys are copied into a new list on each call to index them.
    /// </summary>
    private void SpawnEnemy()
    {
        // pick path
        int index = Random.Range(0, _paths.Keys.Count);
        
        Vector3 spawnPosition = new List<Vector3>(_paths.Keys)[index];
        
        List<Vector3> path = _paths[spawnPosition];
 
        GameObject obj = Instantiate(enemyPrefab, spawnPosition, Quaternion.identity);
        
        if (_enemies == null)
        {
            _enemies = new List<GameObject>();
        }
        // The enemy is tracked even if it lacks EnemyBehavior, so StopGame and heavy shots still
        // destroy it.
        _enemies.Add(obj);
        
        if (obj.TryGetComponent(out EnemyBehavior enemyBehavior))
        {
            EnemyType randomType = EnemyType.EASY;
            
            // 5% spawn chance
            if (Random.Range(0, 20) == 0)
            {
                randomType = EnemyType.HARD;
            }
            // Passing this lets the enemy call EnemyReachedEnd, ShotEnemyDown and RemoveEnemy
            // back.
            enemyBehavior.Setup(spawnPosition, path, this, randomType);
        }
    }

    /// <summary>
    /// Called when an enemy finishes its path. StopGame must run before RestartGame, because
    /// SetupMainMenu resets _points to zero before the record could be taken.
    /// </summary>
    public void EnemyReachedEnd()
    {
        _health--;
        UpdateHealthPanel();
        SpawnWarning("You have been buzzed", 0, 300, 0.5f);
        if (_health <= 0)
        {
            StopGame();
            RestartGame();
        }
    }
    
    /// <summary>
    /// Awards 100 points per kill. A hard enemy adds another 100 and grants a heavy icon, so a
    /// plain kill gives 100 and a hard kill gives 200. A heavy bubble also destroys each tracked
    /// enemy still active, for 100 more each.
    /// </summary>
    public void ShotEnemyDown(bool isHardEnemy = false, bool isHeavyBubble = false)
    {
        _points += 100;
        
        if (isHardEnemy)
        {
            _points += 100;
            
            // spawn heavy bubble
            
            GameObject obj = Instantiate(heavyPrefab, _heavyBulletsLoc.position, Quaternion.identity);
            // Icons spread leftward by 0.65 per icon: the first (Count 0) sits 0.65 right of the
            // anchor, the second on it and the third 0.65 left.
            obj.transform.position += new Vector3(-0.65f, 0, 0) * (_heavyBulletsList.Count - 1);
            
            _heavyBulletsList.Add(obj);
            
        }

        if (isHeavyBubble)
        {
            // Destroyed entries stay in the list until it is replaced; the null check skips them
            // on later passes.
            foreach (GameObject obj in _enemies)
            {
                if(obj != null && obj.activeSelf)
                {
                    Destroy(obj);
                    _points += 100;
                }
            }

        }
        
        UpdatePointsText();
    }

    /// <summary>
    /// Removes the most recent heavy icon. Last throws on an empty list, so Update only calls this
    /// after checking Count &gt; 0.
    /// </summary>
    private void TakeAwayHeavyBullet()
    {
        var obj = _heavyBulletsList.Last();
        Destroy(obj);
        _heavyBulletsList.Remove(obj);
    }

    private void UpdatePointsText()
    {
        _scoreTMP.text = "Score: <#5de381>" + FormattableString.Invariant($"{_points:N0}");
    }

    /// <summary>
    /// _reloading is set before the first yield, because StartCoroutine runs up to that point at
    /// once; this blocks Update from the same frame on for two seconds until the refill.
    /// </summary>
    private IEnumerator Reloading()
    {
        _reloading = true;
        SpawnWarning("<color=#FFFFFF>Reloading...", 0, -200, 0.5f);
        _reloadTMP.text = "Reloading...";
        
        yield return new WaitForSeconds(2f);
        
        RefillBullets();
        _reloading = false;
        _reloadTMP.text = "";
    }

    // Shows every bullet icon again and fills the clip
    private void RefillBullets()
    {
        // Bubble1 through Bubble{_maxBullets} must all exist under the panel, or Find returns null
        // and this throws.
        for (int i = 1; i <= _maxBullets; i++)
        {
            Transform bullet = _bulletsPanel.Find($"Bubble{i}");
            bullet.gameObject.SetActive(true);
            if (bullet.TryGetComponent(out Image image))
            {
                image.sprite = _bubblePopAnimation[0];
            }
        }

        _bullets = _maxBullets;
    }


    // Update is called once per frame
    void Update()
    {
        
        // Checks run in order: the play state, the cooldown tick, the reload lock, the
        // right-button reload, and the empty-clip click. A shot is only considered when all of
        // these pass.
        if (_gameState != GameState.Playing)
            return;
        
        _shootSpeed -= Time.deltaTime;
        
        if (_shootSpeed > 0)
            return;
        
        if(_reloading)
            return;
        
        // Holding the right button starts a reload; the _reloading check above stops it from
        // starting again on later frames.
        if (Input.GetMouseButton(1))
        {
            StartCoroutine(Reloading());
            return;
        }

        if (_bullets <= 0 && !_reloading)
        {
            if (Input.GetMouseButtonDown(0))
            {
                _reloadTMP.text = "Requires reload!";
                SpawnWarning("YOU HAVE NO BULLETS", 0, 0, 1f);
            }
            return;
        }

        // The heavy decision uses hold time from earlier frames, before the update below. On the
        // release frame GetMouseButton is already false and resets _holdTime to zero, so checking
        // afterwards could never fire a heavy shot.
        bool isHeavyBullet = false;

        if (_holdTime > 0.5f && _heavyBulletsList.Count > 0)
        {
            isHeavyBullet = true;
        }
        
        if (Input.GetMouseButton(0))
        {
            _holdTime += Time.deltaTime;
        }
        else
        {
            _holdTime = 0f;
        }

        if (Input.GetMouseButtonUp(0))
        {
            
            // Firing happens on release, not press, so holding the button is what builds up toward
            // a heavy shot.
            _shootSpeed = 0.15f;
            
            _bullets--;
            StartCoroutine(TakeAwayBullet());

            Vector3 mouseWorldPosition = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            
            // A zero-direction raycast tests only the point under the cursor, so any collider
            // there becomes the target.
            RaycastHit2D hit = Physics2D.Raycast(mouseWorldPosition, Vector3.zero);
            GameObject targetEnemy = null;
            if (hit.collider != null)
            {
                targetEnemy = hit.transform.gameObject;
            }
            
            GameObject obj = Instantiate(bubblePrefab, _shootLoc.position, Quaternion.identity);
            
            if (obj.TryGetComponent(out BubbleBehavior bubbleBehavior))
            {
                // A heavy shot is tinted dark red and spends one stored icon.
                if (isHeavyBullet && _heavyBulletsList.Count > 0)
                {
                    Debug.Log("shot strong");
                    if (obj.TryGetComponent(out SpriteRenderer rd))
                    {
                        rd.color = new Color(0.55f, 0.07f, 0.07f, 1f);
                    }

                    TakeAwayHeavyBullet();
                }
                
                if (targetEnemy)
                {
                    bubbleBehavior.Setup(targetEnemy, _bubblePopAnimation, _bubbleIdleAnimation, isHeavyBullet);
                }
                else
                {
                    // ScreenToWorldPoint puts the point at the camera's depth, so z is flattened
                    // to the gameplay plane before the bubble is aimed.
                    mouseWorldPosition.z = 0;
                    bubbleBehavior.Setup(mouseWorldPosition, _bubbleIdleAnimation);
                }
            }

            _holdTime = 0f;
        }
    }
}
