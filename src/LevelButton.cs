/*
 * Shows one map level button. Init stores its number, uuid and icon. When unlocked, it enables the
 * collider, swaps the locked and unlocked visuals and raises alpha on the earned stars.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
  public GameObject locked;
  public GameObject unlocked;
  public GameObject stars;
  public SpriteRenderer icon;

  private int _number;
  private string _uuid;

  public int Number()
  {
    return _number;
  }

  public string Uuid()
  {
    return _uuid;
  }

  public void Init(int number, string uuid, int stars_on_level, bool unlocked, Sprite levelIcon)
  {
    _number = number;
    _uuid = uuid;
    icon.sprite = levelIcon;

    if (unlocked)
    {
      Unlock();
      stars.SetActive(true);
      int i = 1;
      foreach (Transform child in stars.transform)
      {
        // Stars are counted in child order, so 2 stars affects only the first two children.
        if (i <= stars_on_level)
        {
          Color color = child.gameObject.GetComponent<SpriteRenderer>().color;
          color.a = 255;
          child.gameObject.GetComponent<SpriteRenderer>().color = color;
        }
        i++;
      }
    }
  }

  private void Unlock()
  {
    GetComponent<Collider>().enabled = true;
    locked.SetActive(false);
    unlocked.SetActive(true);
  }
}
