/*
 * Keeps the camera at a scaled offset from Target, easing toward it each physics step, and hands
 * control to DOTween moves when focusing on a point or sweeping back. offsetFactor scales a fixed
 * base offset; the zoom methods change only that factor, and FixedUpdate picks up the change and
 * eases toward it. While isTweeningMovement is set the follow loop stops, and each tween's
 * completion clears it again.
 */
using UnityEngine;
using DG.Tweening;

public class CameraController : MonoBehaviour
{
    public Transform Target;
    
    [HideInInspector]
    public float offsetFactor;

    [HideInInspector]
    public float lerpFactor;

    private Vector3 _initialOffset, _currentOffset, newOffset;
    private bool isTweeningMovement;
    private GameManager.Level tempLevel;
    private Tween cameraTween;

    private void Awake()
    {
        // Base offset that offsetFactor scales; it reads Target in Awake, so Target must already
        // be assigned.
        _initialOffset = new Vector3(0f, 18.53f, -25.53f) - Target.transform.position;
        lerpFactor = GameManager.Instance.gameConfig.cameraLerpFactor;
        offsetFactor = 0.1f;
        newOffset = _initialOffset * offsetFactor;
        _currentOffset = newOffset;
    }

    void FixedUpdate()
    {
        if (Target && !isTweeningMovement)
        {
            newOffset = _initialOffset * offsetFactor;
            // In FixedUpdate Time.deltaTime is the fixed step, so with lerpFactor 5 and a 0.02
            // step, t is 0.1 and the offset closes 10% of the remaining gap each step.
            _currentOffset = Vector3.Lerp(_currentOffset, newOffset, Time.deltaTime * lerpFactor);
            transform.position = Target.transform.position + _currentOffset;
        }
    }

    //Tween calls
    public void TweenHorizontalMovement(TweenCallback Callback = null)
    {
        isTweeningMovement = true;
        _currentOffset = _initialOffset * offsetFactor;
        transform.DOMove(Target.transform.position + _currentOffset, 1.5f).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            isTweeningMovement = false;
            Callback?.Invoke();
        });
    }

    public void FocusToPosition(Vector3 pos, float extraOffsetFactor, TweenCallback Callback = null)
    {
        CameraDOMove(pos, 0.5f, extraOffsetFactor, () =>
        {
            Callback?.Invoke();
            // Locks following again after the move when the game is paused, so FixedUpdate does
            // not pull the camera back to Target.
            if (GameManager.Instance.gameState == GameManager.GameState.PAUSED)
                isTweeningMovement = true;
        });
    }

    public void DisableFocus(TweenCallback Callback = null)
    {
        CameraDOMove(Target.transform.position, 0.5f, 1f, Callback);
    }

    private void CameraDOMove(Vector3 pos, float time, float extraOffsetFactor, TweenCallback Callback = null)
    {
        // Kills a previous focus tween first so two DOMove tweens do not fight over the camera
        // position.
        if (cameraTween != null && cameraTween.IsActive())
            cameraTween.Kill();
        isTweeningMovement = true;
        _currentOffset = _initialOffset * offsetFactor;
        cameraTween = transform.DOMove(pos + _currentOffset * extraOffsetFactor, time).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            isTweeningMovement = false;
            Callback?.Invoke();
        });
    }

    //Zoom operations
    public void ChangeZoom(int snakeLevel)
    {
        tempLevel = GameManager.Instance.GetCurrentLevel();
        if (snakeLevel > tempLevel.maxLevel)
            snakeLevel = tempLevel.maxLevel;
        // Linear zoom from startLevel, capped above at maxLevel: minZoom 1, increase 0.1,
        // startLevel 2 and snakeLevel 5 give 1.3.
        offsetFactor = tempLevel.minZoom + tempLevel.cameraOffsetFactorIncrease * (snakeLevel - tempLevel.startLevel);
    }

    public void ResetZoom(int level)
    {
        offsetFactor = GameManager.Instance.gameConfig.levels[level].cameraMenuZoom;
    }

    public void SetOffsetFactor(float offsetFactor)
    {
        this.offsetFactor = offsetFactor;
    }
}
