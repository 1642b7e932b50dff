using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BubbleBehavior : MonoBehaviour
{
    private float _speed = 5f;
    private GameObject _target;

    private Vector3 _direction = Vector3.zero;

    private Vector3 _lastDirection = Vector3.zero;
    private float _timeAlive;

    private List<Sprite> _popAnimations;
    private List<Sprite> _idleAnimations;

    private bool _isAttached = false;

    private float _popSpriteDuration = 0.08f;

    private bool _isHeavyBubble = false;

    // Start is called before the first frame update
    private void Start()
    {
        StartCoroutine(ScalingDown());
    }

    private IEnumerator ScalingDown()
    {
        while (true)
        {
            //increase size if it connected to enemy
            if (_isAttached)
            {
                transform.localScale += new Vector3(0.02f,0.02f,0.02f);
            }
            else //decrease bubble size if not connected
            {
                // Unattached bubbles shrink by about 0.33 per second, and attached ones grow by
                // about 0.67 per second.
                transform.localScale -= new Vector3(0.01f,0.01f,0.01f);
            }
            yield return new WaitForSeconds(0.03f);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        //increment time bubble lasts, if it lasts too long will destroy
        _timeAlive += Time.deltaTime;
        // An attached bubble is left to finish its pop, which destroys it.
        if (_timeAlive > 5 && !_isAttached)
        {
            Destroy(gameObject);
            return;
        }

        //Move down and away from spot shot
        if (!_target && _direction != Vector3.zero)
        {
            // Untargeted bubbles fly in a straight line, and the return keeps them off the homing
            // path below.
            transform.position += _direction * _speed * Time.deltaTime;
            return;
        }

        //If enemy spawns within range, will move towards the next enemy
        if (_target != null)
        {
            // The heading is stored so that the bubble keeps flying this way once its target is
            // gone.
            _lastDirection = (_target.transform.position - transform.position).normalized;
            // The bubble stays within 0.1 of the enemy, so only the first such frame starts the pop.
            if (!_isAttached && Vector3.Distance(transform.position, _target.transform.position) < 0.1f)
            {
                EnemyBehavior enemyBehavior;
                if (_target.TryGetComponent(out enemyBehavior))
                {
                    enemyBehavior.AttachedBubble();
                }
                StartCoroutine(ExplodeBubble());
            }
        }

        transform.position += _lastDirection * _speed * Time.deltaTime;
    }

    //Loops the animation of the bubble idle sprite
    private IEnumerator IdleAnimation()
    {
        var count = 0;
        var image = transform.GetComponent<SpriteRenderer>();
        while (true)
        {
            if (_isAttached)
            {
                break;
            }
            image.sprite = _idleAnimations[count];
            yield return new WaitForSeconds(0.05f);
            count++;

            if (count == _idleAnimations.Count)
            {
                count = 0;
            }
        }
    }

    //Initiate Explode Enemy and pop the animation
    private IEnumerator ExplodeBubble()
    {
        // Setting this switches scaling to growth and ends the idle loop at its next tick.
        _isAttached = true;
        var spriteRend = transform.GetComponent<SpriteRenderer>();

        var count = 0;

        do
        {
            spriteRend.sprite = _popAnimations[count];
            // The pop lasts sprite count × 0.08 s, so six sprites take 0.48 s.
            yield return new WaitForSeconds(_popSpriteDuration);
            count++;
        } while (count != _popAnimations.Count);

        // Another bubble, or the end of the path, may have removed the target during the pop.
        if (!_target || _target == null || _target.activeSelf == false)
        {
            Destroy(gameObject);
            yield break;
        }
        if (_target.TryGetComponent(out EnemyBehavior enemyBehavior))
        {
            enemyBehavior.DestroyedByBubble(_isHeavyBubble);
        }
        Destroy(_target);
        Destroy(gameObject);
    }

    /// <summary>
    ///     This is for when the bullet attaches to the enemy, it will get target the enemy and eat from it
    /// </summary>
    /// <param name="target"></param>
    public void Setup(GameObject target, List<Sprite> popAnimations, List<Sprite> idleAnimation, bool heavyBubble = false)
    {
        // The pop list must hold at least one sprite, because the do-while shows entry 0 before
        // checking the count.
        _isHeavyBubble = heavyBubble;
        _popAnimations = popAnimations;
        _target = target;
        _idleAnimations = idleAnimation;
        StartIdleAnimation();
    }

    /// <summary>
    ///     Bullet flysway if it doesnt have a target
    /// </summary>
    /// <param name="position"></param>
    public void Setup(Vector3 position, List<Sprite> idleAnimation)
    {
        // If position equals the bubble's own position, the direction is zero and the bubble stays
        // put.
        _direction = (position - transform.position).normalized;
        _idleAnimations = idleAnimation;
        StartIdleAnimation();
    }

    private void StartIdleAnimation()
    {
        StartCoroutine(IdleAnimation());
    }
}
