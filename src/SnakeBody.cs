using System.Collections;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// One part of a snake's body: the pooled "BodyPart" object, tagged "BodyPart" on snakeBodyLayer,
/// a child of the snake's root (beside the Snake object). Its order is its index in
/// Snake.bodyParts. Every gapOverTime (Snake.FixedUpdate) it takes as target the spot where the
/// part ahead of it is (the head for order 0), and reaches it over the next gapOverTime. So the
/// parts keep one gap apart along the head's track.
/// </summary>
public class SnakeBody : MonoBehaviour
{
    [HideInInspector]
    public int myOrder;
    [HideInInspector]
    public Snake mySnake;
    [HideInInspector]
    public Transform thisTransform;

    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private Vector3 startPos, targetPos;
    private float moveTime;
    private Tween scaleTween;
    private float scaleTime = 0.2f;
    private float fakeLifeTime = 1f;
    private float fakeLeaveGap = 0.1f;

    private void Awake()
    {
        thisTransform = transform;
        meshFilter = GetComponentInChildren<MeshFilter>();
        meshRenderer = GetComponentInChildren<MeshRenderer>();
    }

    /// <summary>
    /// Sets up a part that Snake.CreateNewBodyParts has just spawned and added to bodyParts. A part
    /// after the first starts where the part ahead is, so the body grows at its tail. A fake part
    /// (growth beyond the level's maxLevel) leaves after a moment through Snake.RemoveBodyPart, the
    /// fake parts of one batch one after the other.
    /// </summary>
    public void SetBodyPart(int order, int batchIndex, bool isFake, bool setScale)
    {
        myOrder = order;
        mySnake = thisTransform.parent.GetComponentInChildren<Snake>();

        if (order > 0)
        {
            thisTransform.position = mySnake.bodyParts[order - 1].thisTransform.position;
        }

        startPos = thisTransform.position;
        targetPos = startPos;
        moveTime = 0f;

        if (setScale)
        {
            SetGhostScale();
        }

        if (mySnake.equippedSkin != null)
        {
            SetMeshAndMaterial(mySnake.equippedSkin.cubeMesh, mySnake.snakeMaterial);
        }

        if (isFake)
        {
            StartCoroutine(LeaveAfter(fakeLifeTime + batchIndex * fakeLeaveGap));
        }
    }

    public void SetTargetPos()
    {
        startPos = thisTransform.position;
        targetPos = myOrder == 0 ? mySnake.thisTransform.position : mySnake.bodyParts[myOrder - 1].thisTransform.position;
        moveTime = 0f;
    }

    public void CustomFixedUpdate(float deltaTime)
    {
        moveTime += deltaTime;
        thisTransform.position = Vector3.Lerp(startPos, targetPos, moveTime / mySnake.gapOverTime);

        if (thisTransform.position != targetPos)
        {
            thisTransform.LookAt(targetPos);
        }
    }

    /// <summary>
    /// Grows or shrinks to the snake's new scale (Snake.LevelUp).
    /// </summary>
    public void SetScale()
    {
        KillScaleTween();
        scaleTween = thisTransform.DOScale(mySnake.thisTransform.localScale, scaleTime);
    }

    /// <summary>
    /// Takes the snake's scale at once.
    /// </summary>
    public void SetGhostScale()
    {
        KillScaleTween();
        thisTransform.localScale = mySnake.thisTransform.localScale;
    }

    public void SetMeshAndMaterial(Mesh mesh, Material material)
    {
        meshFilter.mesh = mesh;
        meshRenderer.material = material;
    }

    private void KillScaleTween()
    {
        if (scaleTween != null)
        {
            scaleTween.Kill();
            scaleTween = null;
        }
    }

    // Despawning the part stops this, so a part that died with its snake never comes back here.
    private IEnumerator LeaveAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        mySnake.RemoveBodyPart(gameObject, myOrder);
    }
}
