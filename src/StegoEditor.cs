/*
 * Editor gizmo for a Stego: in editor mode it shows two draggable handles joined by a line, and it
 * hides them in other modes. When a dragged handle crosses to the wrong side of the enemy, the
 * other handle is mirrored across it and the enemy's direction flips. The handle references then
 * swap, which keeps leftHandle on the left.
 */
using UnityEngine;

public class StegoEditor : MonoBehaviour
{
    public GameObject leftHandle;
    public GameObject rightHandle;

    private LineRenderer _lineRenderer;
    
	void Start()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        if (Globals.gameState == GameState.IN_EDITOR)
        {
            _lineRenderer.positionCount = 2;
            _lineRenderer.enabled = true;
            leftHandle.SetActive(true);
            rightHandle.SetActive(true);
        } else {
            _lineRenderer.enabled = false;
            leftHandle.SetActive(false);
            rightHandle.SetActive(false);
        }
    }

    void Update()
    {
        Vector3[] positions = { leftHandle.transform.position, rightHandle.transform.position };
        _lineRenderer.SetPositions(positions);
    }

    public int GetDirection()
    {
        return GetComponent<Stego>().GetDirection();
    }

    public void HandleMoved(GameObject handle)
    {
        GameObject otherHandle = handle == leftHandle ? rightHandle : leftHandle;
        // Handles are pinned to y = 0 and z = -1, whatever position the drag gives.
        handle.transform.position = new Vector3(handle.transform.position.x, 0f, -1.0f);

        if (handle == rightHandle && handle.transform.position.x < transform.position.x ||
            handle == leftHandle && handle.transform.position.x > transform.position.x)
        {
            // Swap direction and position
            float newXPosition = ( Mathf.Abs(otherHandle.transform.position.x - transform.position.x) * ( handle == rightHandle ? +1 : -1) ) + transform.position.x;

            // Example: with the enemy at x = 5 and handles at 2 and 8, dragging the right handle
            // to 4 moves the left one to 3 × +1 + 5 = 8, and then the references swap.
            otherHandle.transform.position = new Vector3(newXPosition, 0f, -1.0f);
            GetComponent<Stego>().SwapDirection();
            Orientate();

            // New Swap objects
            GameObject aux = leftHandle;
            leftHandle = rightHandle;
            rightHandle = aux;
        }
    }

    public void HandleReleased(GameObject handle)
    {
    }

    private void Orientate()
    {
        gameObject.GetComponent<SpriteRenderer>().flipX = GetDirection() == (int) StegoDirection.RIGHT;
    }
}
