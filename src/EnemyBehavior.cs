using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EnemyBehavior : MonoBehaviour
{
    private float _speed = 2f;

    private int _pathIndex;
    private List<Vector3> _path;

    private Vector3 _startPoint;
    private Vector3 _target;
    private Vector3 _lastPoint;

    private float _totalDistance;
    private float _minScale = 0.1f;
    private float _maxScale = 2f;

    private GameManager _gameManager;
    private List<Sprite> _animation;

    private GameManager.EnemyType _enemyType;


    /// <summary>
    ///     Returns type of enemy
    /// </summary>
    public GameManager.EnemyType GetEnemyType()
    {
        return _enemyType;
    }

    private void Start()
    {
        // ScalingUp overwrites this at its next tick.
        transform.localScale = new Vector3(_minScale, _minScale, _minScale);
    }

    private void Update()
    {
        //Updates enemy position based on the target position
        var direction = (_target - transform.position).normalized;
        transform.position += direction * _speed * Time.deltaTime;

        // An enemy counts as arriving within 0.1 of a waypoint, and then it heads for the next
        // one.
        if (Vector3.Distance(transform.position, _target) < 0.1f)
        {
            _pathIndex++;
            // Passing the last waypoint costs the player, and the enemy is removed.
            if (_pathIndex == _path.Count)
            {
                _gameManager.EnemyReachedEnd();
                Destroy(gameObject);
                return;
            }

            SetupNewTargetLoc(_pathIndex);
        }
    }

    /// <summary>
    ///     Called on when enemy was destroyed by bubble it will remove and update's score
    /// </summary>
    /// <param name="wasHeavyBubble">When True will give more score if the enemy was destroyed by not enough shots</param>
    public void DestroyedByBubble(bool wasHeavyBubble = false)
    {
        _gameManager.RemoveEnemy(gameObject);
        _gameManager.ShotEnemyDown(_enemyType == GameManager.EnemyType.HARD, wasHeavyBubble);
    }

    private float CalculateTotalDistance()
    {
        float totalDistance = 0;
        var lastPoint = _startPoint;

        // The route runs from the start through every waypoint. Start (0,0,0) and points (3,4,0),
        // (3,10,0) give 5 + 6 = 11.
        foreach (var point in _path)
        {
            totalDistance += Vector3.Distance(lastPoint, point);
            lastPoint = point;
        }

        return totalDistance;
    }

    /// <summary>
    ///     This function will increase enemy size based on how far they have walked - means they appear like they are coming at
    ///     the camera.
    ///     It also makes them darker to show them further away
    /// </summary>
    private IEnumerator ScalingUp()
    {
        var lastPos = transform.position;
        float distanceTraveled = 0;
        var spriteRend = transform.GetComponent<SpriteRenderer>();

        while (true)
        {
            // This counts the distance actually moved, so any turning back near a waypoint also
            // counts.
            distanceTraveled += Vector3.Distance(transform.position, lastPos);
            lastPos = transform.position;

            // This is the share of the route still left, clamped to 0.1..1. At the start it is 1,
            // giving scale 0.1 and brightness 0.37. Halfway it is 0.5, giving scale 1.05 and
            // brightness 0.685. Near the end it is 0.1, giving scale 1.81.
            var lerpValue = Mathf.Clamp((_totalDistance - distanceTraveled) / _totalDistance, _minScale, 1);
            var brightness = Mathf.Lerp(1f, 0.37f, lerpValue);

            spriteRend.color = new Color(brightness, brightness, brightness, 1);

            var scale = Mathf.Lerp(_maxScale, _minScale, lerpValue);
            transform.localScale = new Vector3(scale, scale, scale);

            yield return new WaitForSeconds(0.02f);
        }
    }

    //Iterate through animations - source used in bubble behaviour
    private IEnumerator IdleAnimation()
    {
        var image = transform.GetComponent<SpriteRenderer>();

        var count = 0;
        while (true)
        {
            image.sprite = _animation[count];
            yield return new WaitForSeconds(0.1f);
            count++;

            if (count == _animation.Count)
            {
                count = 0;
            }
        }
    }

    public void AttachedBubble()
    {
        // The slowdown from 2 to 0.5 is never undone.
        _speed = 0.5f; //Decrease speed when attached to bubble
    }

    public void Setup(Vector3 startPos, List<Vector3> path, GameManager gameManager,
        GameManager.EnemyType enemyType = GameManager.EnemyType.EASY)
    {
        _gameManager = gameManager;
        _startPoint = startPos;
        _path = path;
        _lastPoint = path.LastOrDefault();
        _enemyType = enemyType;
        // Every type other than EASY uses the second animation set.
        _animation = enemyType == GameManager.EnemyType.EASY
            ? gameManager.GetEnemy1IdleAnimations()
            : gameManager.GetEnemy2IdleAnimations();
        StartCoroutine(IdleAnimation());
        // Order matters here, because StartCoroutine runs ScalingUp up to its first yield right
        // away, which needs _totalDistance already set. The path must not be empty, or _path[0]
        // throws.
        SetupNewTargetLoc();
        _totalDistance = CalculateTotalDistance();
        StartCoroutine(ScalingUp());
    }

    private void SetupNewTargetLoc(int index = 0)
    {
        _pathIndex = index;
        _target = _path[index];
    }
}
