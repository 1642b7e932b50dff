using TMPro;
using UnityEngine;

public class WarningLogic : MonoBehaviour
{
    RectTransform _rectTransform;
    TMP_Text _tmp;

    Color _color;

    float _speed = 100;
    float _aliveSpeed = 1;

    void Start()
    {
        _rectTransform = transform.GetComponent<RectTransform>();
        _tmp = transform.GetComponent<TMP_Text>();

        _color = _tmp.color;
    }

    /// <summary>
    /// Call before the first Update so the fade rate applies from the start.
    /// </summary>
    public void Setup(float aliveSpeed = 1)
    {
        _aliveSpeed = aliveSpeed;
    }

    void Update()
    {
        float speed = _speed * Time.deltaTime;
        _rectTransform.localPosition += new Vector3(0, speed, 0);

        float a = _tmp.color.a;
        // Alpha drops a fixed 0.005 * _aliveSpeed per frame, not per second, so fade time depends
        // on frame rate; at 1 it takes 200 frames from full opacity.
        _color.a = a - 0.005f * _aliveSpeed;

        if (_color.a <= 0)
        {
            Destroy(gameObject);
        }
        else
        {
            _tmp.color = _color;
        }
    }
}
