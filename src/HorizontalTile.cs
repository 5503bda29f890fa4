/*
 * Builds a stretchable strip of child sprites (a left part, middle parts and a right part) that is
 * sized and rotated to span two handles. Init lays out the parts. While a handle is dragged,
 * HandleMoved anchors the tile at the other handle, and AdjustWidth and AdjustRotation then add or
 * hide middle parts and tilt the tile. HandleReleased snaps and recenters everything. _width,
 * _objectWidth, _nbParts and _rotation are shared by every layout step.
 */
using UnityEngine;


public class HorizontalTile : MonoBehaviour
{
  public Texture2D left;
  public Texture2D middle;
  public Texture2D right;
  public GameObject leftHandle;
  public GameObject rightHandle;

  // Default is 1
  public float yScale = 1f;
  public bool allowRotation = true;

  /// <summary>
  /// Filled in OnEnable, which must run before AddSprite or RemoveSprite resize these colliders.
  /// </summary>
  private BoxCollider2D [] _colliders = null;

  public void OnEnable()
  {
    _colliders = GetComponents<BoxCollider2D>();
  }

  private void RepostionSprites()
  {
    // We need to set this object angle to 0 before calculating sprites positions
    this.transform.eulerAngles = new Vector3(0, 0, 0);

    // Reposition child objects
    Component[] sprites = GetComponentsInChildren(typeof(SpriteRenderer));
    // Middle parts take slots 1, 2, ... in child order; end parts are placed by texture.
    int i = 1;

    foreach(SpriteRenderer sprite in sprites)
    {
      if (sprite.gameObject.activeSelf && sprite.gameObject.name == _childName)
      {
        int part = i;
            
        if (sprite.sprite.texture == left)
        {
          part = 0;
        }
        else if (sprite.sprite.texture == right)
        {
          part = _nbParts - 1;
                
        }
        else
        {
          i++;
        }
            
        // Parts pivot at their left edge. Example: 4 parts of width 1, _width 4, tile x 10, idle:
        // parts at 8, 9, 10 and 11 span 8 to 12, centered on the tile.
        float x = part * _objectWidth + this.transform.position.x;
        if (_movingHandle == null)
        {
          x -= _width / 2;
        }
        else if (_movingHandle == leftHandle)
        {
          // A dragged left handle means the tile sits on the right handle, so the strip ends
          // there. With the right handle dragged, there is no shift.
          x -= _width;
        }
            
        sprite.gameObject.transform.position = new Vector3(x, this.transform.position.y, this.transform.position.z);
        sprite
          .gameObject
            .transform
              .eulerAngles = Vector3.zero;
      }
    }
    // Restore Global object rotation
    this.transform.eulerAngles = new Vector3(0, 0, _rotation);
  }

  private void AddSprite(Texture2D texture)
  {
    // Create a child object
    GameObject childObject = new GameObject();
    childObject.name = _childName;
    childObject.transform.localScale = new Vector3(1, yScale, 1);

    // Add sprite to child object
    SpriteRenderer spriteRenderer = childObject.AddComponent<SpriteRenderer>();
    childObject.transform.position = this.transform.position;
    // Pivot (0, 0.5) anchors each part at its left edge, which RepostionSprites relies on.
    spriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0f, 0.5f));
    spriteRenderer.sortingLayerName = "Foreground";

    // Each new part overwrites _objectWidth, so layout assumes all parts share the last width.
    _objectWidth = spriteRenderer.sprite.bounds.size.x / this.transform.localScale.x;
    _width += _objectWidth;
    childObject.transform.parent = this.transform;

    // Expand collider with new element
    foreach (BoxCollider2D collider in _colliders)
    {
      collider.size = new Vector2(_width, collider.size.y);
    }
  }

  private void RemoveSprite(Texture2D texture)
  {
    Component[] sprites = GetComponentsInChildren(typeof(SpriteRenderer));
        
    foreach(SpriteRenderer sprite in sprites)
    {
      if (sprite.gameObject.name == _childName)
      {
        if (sprite.sprite.texture == texture)
        {
          sprite.gameObject.SetActive(false);
          _width -= _objectWidth;

          // Update collider accordingly
          foreach (BoxCollider2D collider in _colliders)
          {
            collider.size = new Vector2(_width, collider.size.y);
          }
          return;
        }
      }
    }
    return;
  }

  private void RepositionHandle(GameObject handle)
  {
    // Handles start at the tile position at z -2. When idle they shift half the width each way; a
    // dragged handle shifts the full width, leaving the other one at the anchor.
    int sign = (handle == leftHandle ? -1 : 1);
        
    handle.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, -2);
    if (_movingHandle != null)
    {
      if (_movingHandle == handle)
      {
        handle.transform.Translate(new Vector2(_width * sign, 0));
      }
    }
    else
    {
      handle.transform.Translate(new Vector2(_width / 2 * sign, 0));
    }
  }

  /// <summary>
  /// Handles stay visible only in the editor. nbParts counts both ends, so 4 gives left,
  /// two middles and right.
  /// </summary>
  public void Init(int nbParts)
  {
    if (Globals.gameState != GameState.IN_EDITOR)
    {
      leftHandle.SetActive(false);
      rightHandle.SetActive(false);
    }
    
    _nbParts = nbParts;

    AddSprite(left);
    // Post-decrement: nbParts 2 adds no middles, and 3 adds one.
    while (nbParts-- > 2)
    {
      AddSprite(middle);
    }
    AddSprite(right);
    RepostionSprites();

    RepositionHandle(leftHandle);
    RepositionHandle(rightHandle);
  }

  public int GetNbParts()
  {
    return _nbParts;
  }

  public float GetRotation()
  {
    return _rotation;
  }

  private void HandleMoved(GameObject handle)
  {
    GameObject otherHandle = (handle == leftHandle ? rightHandle : leftHandle);

    // Only the first move of a drag anchors the tile at the other handle and re-lays out from it.
    if (_movingHandle == null)
    {
      _movingHandle = handle;
      this.transform.position = new Vector3(otherHandle.transform.position.x, otherHandle.transform.position.y, 1);
      RepositionHandle(leftHandle);
      RepositionHandle(rightHandle);
      RepostionSprites();
    }

    if (!allowRotation)
    {
      // If rotation is not allow then, allow only horizontal move
      handle.transform.position = new Vector3(handle.transform.position.x, handle.transform.parent.transform.position.y, -1);
    }

    AdjustWidth();
    AdjustRotation();
  }


  public void AdjustWidth()
  {
    // Compute width diff between handles
    float off = Vector3.Distance(rightHandle.transform.position, leftHandle.transform.position);
    // Loops until nothing changes, so one call absorbs a large jump. Example: with width 1 and
    // _width 4, a gap of 5.5 adds one part (5.5 > 5), then stops.
    int n = 0; 

    do
    {
      n = 0;
          if (off > _width + _objectWidth)
          {
            _nbParts ++;
            n = 1;
            AddSprite(middle);
          }
          else if ((_movingHandle != null && off < _width - _objectWidth && _nbParts > 2) || (_movingHandle == null && off < _width && _nbParts > 2))
          {
            // While dragging, the gap must fall a full part below _width before a middle is
            // dropped. When idle, any gap below _width drops one. The count never goes below 2.
            _nbParts --;
            n = -1;
            RemoveSprite(middle);
          }

          if (n != 0)
          {
            RepostionSprites();
          }
    } while (n != 0);
  }

  public void AdjustRotation()
  {
    Vector3 v = rightHandle.transform.position - leftHandle.transform.position;

        
    if (allowRotation)
    {
      // The angle is unsigned and clamped to 90; the sign comes from the dragged handle. Example:
      // left handle dragged below the anchor, v at 30: the first negation gives -30, and the
      // left-handle negation brings it back to 30.
      _rotation = Vector2.Angle(Vector2.right, v);
      if (_rotation > 90)
      {
        _rotation = 90;
            
      }
      if (_movingHandle != null)
      {
        if (_movingHandle.transform.position.y < this.transform.position.y)
        {
          _rotation *= -1;
        }
      }

      if (_movingHandle != null && _movingHandle == leftHandle)
      {
        _rotation *= -1;
      }

      this.transform.eulerAngles = new Vector3(0, 0, _rotation);
    }
  }


  // Restore this tile from undo/redo.
  public void RestoreFromUndo(GameObject handle)
  {
    // Save handles positions
    Vector2 left = leftHandle.transform.position;
    Vector2 right = rightHandle.transform.position;

    // Center object
    CenterObject();

    // Adjust width based on new handles positions
    AdjustWidth();

    // Adjust default rotation to 0 ou 90 in each side
    _movingHandle = handle;
    // Set only for this call, so AdjustRotation takes its sign from this handle. It is then
    // cleared so the layout centers.
    AdjustRotation();
    _movingHandle = null;

    // Restore Handles position 
    leftHandle.transform.position = left;
    // Written back in case centering or rotating the tile carried the handles with it.
    rightHandle.transform.position = right;

    RepostionSprites();
  }

  private void CenterObject()
  {
    Vector3 center = new Vector3(
                                 (leftHandle.transform.position.x + rightHandle.transform.position.x) / 2,
                                 (leftHandle.transform.position.y + rightHandle.transform.position.y) / 2,
                                 1);
    this.transform.position = center;
  }

  private void HandleReleased(GameObject handle)
  {
    // Snaps the dragged handle to a whole-part length while _movingHandle is still set, so
    // CenterObject uses that snapped span.
    RepositionHandle(_movingHandle);
    _movingHandle = null;

    CenterObject();
    RepostionSprites();

    RepositionHandle(leftHandle);
    RepositionHandle(rightHandle);
  }

  // Fields
  private GameObject _movingHandle = null;
  public float _width = 0;
  public float _objectWidth = 0;
  public int _nbParts = 0;
  public float _rotation = 0;
  private const string _childName = "Texture Part";
}
