/*
 * Marks an object as selected by pulsing its sprites between mid gray and white. It sends
 * OnSelected in Start and OnDeselected when destroyed, and neither message needs a receiver. Init
 * and the getters let the pulse phase be set or read.
 */
using UnityEngine;

public class ItemSelected : MonoBehaviour
{
  private SpriteRenderer _spriteRenderer;
  private float _grayValue = 0.5f;
  private int _direction = 1;

  public void Init(float grayValue, int direction)
  {
    _grayValue = grayValue;
    _direction = direction;
  }

  public float getGrayValue()
  {
    return _grayValue;
  }

  public int getDirection()
  {
    return _direction;
  }

  void Start()
  {
    // The null check in Update tolerates this object having no SpriteRenderer.
    _spriteRenderer = GetComponent<SpriteRenderer>();
    gameObject.SendMessage("OnSelected", SendMessageOptions.DontRequireReceiver);
  }

  void Update()
  {
    // Gray moves one unit per second and bounces between 0.5 and 1, so a full dark-light-dark
    // cycle takes one second.
    _grayValue += Time.deltaTime * _direction;
    if (_grayValue > 1.0f)
    {
      _grayValue = 1.0f;
      _direction = -1;
    }
    else if (_grayValue < 0.5f)
    {
      _grayValue = 0.5f;
      _direction = 1;
    }

    Color color = new Color(_grayValue, _grayValue, _grayValue);
    if (_spriteRenderer != null)
    {
      _spriteRenderer.color = color;
    }

    // Need to apply the grey effect to all childs
    Component[] sprites = GetComponentsInChildren(typeof(SpriteRenderer));
    foreach(SpriteRenderer sprite in sprites)
    {
      // Handle-tagged sprites keep their own color.
      if (sprite.gameObject.tag != "Handle")
      {
        sprite.color = new Color(_grayValue, _grayValue, _grayValue);
      }
    }
  }

  void OnDestroy()
  {
    // Need to remove the grey effect  to all childs
    Component[] sprites = GetComponentsInChildren(typeof(SpriteRenderer));
    foreach(SpriteRenderer sprite in sprites)
    {
      if (sprite.gameObject.tag != "Handle")
      {
        sprite.color = Color.white;
      }
    }
    gameObject.SendMessage("OnDeselected", SendMessageOptions.DontRequireReceiver);
  }
}
