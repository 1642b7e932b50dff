/*
 * Moves a TextMeshPro label upward at 100 units per second and fades its alpha each frame, then
 * destroys its game object once alpha reaches zero; Setup scales the fade rate.
 */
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

        // Cached once, so later frames change only alpha and the text keeps its starting RGB.
        _color = _tmp.color;
    }

    public void Setup(float aliveSpeed = 1)
    {
        _aliveSpeed = aliveSpeed;
    }

    void Update()
    {
        float speed = _speed * Time.deltaTime;
        _rectTransform.localPosition += new Vector3(0, speed, 0);

        float a = _tmp.color.a;
        // Alpha drops 0.3 * _aliveSpeed per second; at 1 it takes 3.3 s from full opacity.
        _color.a = a - 0.3f * _aliveSpeed * Time.deltaTime;

        // Alpha at or below zero is never written back.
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
