using System.Collections;
using UnityEngine;

/// <summary>
/// Drives the first-launch tutorial. It sits on a child of the tutorial's root, which starts
/// inactive and which GameManager.StartTutorial activates right after CustomStart.
/// - A ghost snake (Snake.isGhost) shows a loop around ghostTarget again and again, along the
///   points under ghostPath (at least two, in order).
/// - Until the ghost's first loop the game is paused and the camera holds on the show. That loop
///   opens the hints (Snake.EatTargetWithGhost), and then the player plays.
/// - The player's loops swallow the tutorial's targets (MeshColliderDetector). When all are eaten,
///   "Well Done!" shows and the first game starts.
/// </summary>
public class TutorialLines : MonoBehaviour
{
    public Transform spawnPoint;
    public Transform targetIndicator;
    public Snake ghostSnake;
    public Target ghostTarget;
    public Transform ghostPath;
    public Target[] targets;

    [HideInInspector]
    public int loopStartFinishCounter;

    private bool isStarted;
    private bool isCompleted;
    private float ghostWaitTime = 1f;
    private float finishDelay = 2f;

    public void CustomStart()
    {
        isStarted = true;
        isCompleted = false;
        loopStartFinishCounter = 0;
        targetIndicator.gameObject.SetActive(false);

        // While paused the camera stays on the focused point (CameraController.FocusToPosition) and
        // the player waits.
        GameManager.Instance.PauseGame();
        GameManager.Instance.cameraController.FocusToPosition(ghostTarget.transform.position, 1f);
    }

    private void OnEnable()
    {
        if (isStarted)
        {
            StartCoroutine(GhostShow());
        }
    }

    private void Update()
    {
        if (isStarted && !isCompleted && AreTargetsEaten())
        {
            isCompleted = true;
            StartCoroutine(Complete());
        }
    }

    /// <summary>
    /// Called for every loop drawn during the tutorial (Snake.DrawCollider), where a game calls
    /// OnDrawMesh on its level's targets: here the tutorial's targets get it.
    /// </summary>
    public void SaveTargetTransforms()
    {
        for (int i = 0; i < targets.Length; i++)
        {
            if (!targets[i].isEaten)
            {
                targets[i].OnDrawMesh();
            }
        }
    }

    /// <summary>
    /// Ends the tutorial, played to its end or skipped (TutorialPanel's skip button): saves it as
    /// finished, closes its screens and starts the first game, of gameConfig.gameTypeAfterTutorial.
    /// GameManager hides the tutorial's root once the camera has moved to that game.
    /// </summary>
    public void FinishTutorial(bool skip)
    {
        if (SaveManager.Instance.state.isTutorialFinished)
        {
            return;
        }

        SaveManager.Instance.SetTutorialFinished();
        isStarted = false;

        ghostSnake.transform.parent.gameObject.SetActive(false);
        targetIndicator.gameObject.SetActive(false);

        UIManager.Instance.tutorialPanel.HideTutorialFinishText();
        if (skip)
        {
            UIManager.Instance.tutorialPanel.TutorialTextCloseAnim();
        }
        UIManager.Instance.tutorialPanel.CloseControlsInfo();

        // The player is taken off, so that StartGame brings it back on the game's level.
        GameManager.Instance.player.OnGameEnded(false, Snake.DieReason.GAME_FINISHED);
        GameManager.Instance.StartGame(0, GameManager.Instance.gameConfig.gameTypeAfterTutorial);
    }

    private IEnumerator GhostShow()
    {
        // One frame on, everything under the tutorial's root is awake.
        yield return null;

        for (int i = 0; i < targets.Length; i++)
        {
            targets[i].OnGameEnded();
            targets[i].ActivateColliders();
        }

        // The ghost's loop is only shown: its mesh collider eats nothing. Its id differs from the
        // player's 0, so a loop never takes the other's parts for its own (Snake.CheckJointPoints).
        ghostSnake.meshCollider.enabled = false;
        ghostSnake.id = -1;
        ghostSnake.SetGhostTarget(ghostTarget);
        Transform ghostHead = ghostSnake.thisTransform;

        while (isStarted)
        {
            ghostSnake.ResetTargetForGhost();

            // Facing the first leg, so the body is laid out behind it.
            ghostHead.position = GhostPathPoint(0);
            ghostSnake.headParent.LookAt(GhostPathPoint(1));
            ghostSnake.GhostReset();
            ghostSnake.SetGhostScale();

            for (int i = 1; i < ghostPath.childCount; i++)
            {
                Vector3 point = GhostPathPoint(i);
                ghostSnake.headParent.LookAt(point);

                while (ghostHead.position != point)
                {
                    Vector3 toPoint = point - ghostHead.position;
                    float step = ghostSnake.movementSpeed * Time.deltaTime;
                    ghostHead.position = toPoint.magnitude <= step ? point : ghostHead.position + toPoint.normalized * step;
                    yield return null;

                    if (!isStarted)
                    {
                        yield break;
                    }
                }
            }

            ghostSnake.EatTargetWithGhost();

            if (loopStartFinishCounter == 1)
            {
                GameManager.Instance.ResumeGame(GameManager.GameState.TUTORIAL);
                GameManager.Instance.cameraController.DisableFocus();
            }

            yield return new WaitForSeconds(ghostWaitTime);
        }
    }

    // The path's point at that index, at the height of the ghost's head.
    private Vector3 GhostPathPoint(int index)
    {
        Vector3 point = ghostPath.GetChild(index).position;
        point.y = ghostSnake.thisTransform.position.y;
        return point;
    }

    private IEnumerator Complete()
    {
        // The player halts while "Well Done!" shows (Snake.OnGameStopped acts in the tutorial).
        // Paused, it stays halted when the speed burst of its last eat comes (Snake.Boost).
        GameManager.Instance.player.OnGameStopped();
        GameManager.Instance.PauseGame();
        targetIndicator.gameObject.SetActive(false);
        UIManager.Instance.tutorialPanel.TutorialTextCloseAnim();
        UIManager.Instance.tutorialPanel.ShowTutorialFinishText();

        yield return new WaitForSeconds(finishDelay);

        FinishTutorial(false);
    }

    private bool AreTargetsEaten()
    {
        for (int i = 0; i < targets.Length; i++)
        {
            if (!targets[i].isEaten)
            {
                return false;
            }
        }

        return true;
    }
}
