using UnityEngine;

/// <summary>
/// An arrow at the edge of the screen that points at one rival snake while that rival is off
/// screen. It is pooled as "SnakeArrowIndicator" under GamePanel.snakeArrowIndicators, an overlay
/// canvas where a position is in screen pixels. The arrow graphic is a child object that points
/// up. It is hidden while the rival is on screen or dead.
/// </summary>
public class SnakeArrowIndicator : MonoBehaviour
{
    public GameObject arrow;

    [HideInInspector]
    public Snake mySnake;

    private Transform thisTransform;
    private float edgeMargin = 60f;

    private void Awake()
    {
        thisTransform = transform;
    }

    public void SetSnake(Snake snake)
    {
        mySnake = snake;
    }

    private void Update()
    {
        if (mySnake == null || mySnake.isDead)
        {
            arrow.SetActive(false);
            return;
        }

        Vector3 viewportPos = GameManager.Instance.gameCamera.WorldToViewportPoint(mySnake.thisTransform.position);

        if (viewportPos.z > 0f && viewportPos.x >= 0f && viewportPos.x <= 1f && viewportPos.y >= 0f && viewportPos.y <= 1f)
        {
            arrow.SetActive(false);
            return;
        }

        // From the screen's centre toward the rival. Behind the camera the projection is mirrored.
        Vector2 direction = new Vector2((viewportPos.x - 0.5f) * Screen.width, (viewportPos.y - 0.5f) * Screen.height);
        if (viewportPos.z < 0f)
        {
            direction = direction * -1f;
        }

        // Stretched or shrunk until it meets the nearer edge, less the margin.
        float toEdge = Mathf.Min((Screen.width / 2f - edgeMargin) / Mathf.Abs(direction.x), (Screen.height / 2f - edgeMargin) / Mathf.Abs(direction.y));

        thisTransform.position = new Vector3(Screen.width / 2f + direction.x * toEdge, Screen.height / 2f + direction.y * toEdge, 0f);
        thisTransform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f);
        arrow.SetActive(true);
    }
}
