using UnityEngine;

/// <summary>
/// The tutorial's controls hint. The ghost's first loop opens the controls info
/// (Snake.EatTargetWithGhost), and this closes it as soon as the player steers. It sits under the
/// tutorial's root, so it runs only while the tutorial does.
/// </summary>
public class TutorialControls : MonoBehaviour
{
    private bool isControlsInfoClosed;

    private void OnEnable()
    {
        isControlsInfoClosed = false;
    }

    private void Update()
    {
        if (!isControlsInfoClosed &&
            GameManager.Instance.tutorialLines.loopStartFinishCounter > 0 &&
            GameManager.Instance.gameState == GameManager.GameState.TUTORIAL &&
            InputHandler.Get3DInput() != Vector3.zero)
        {
            isControlsInfoClosed = true;
            UIManager.Instance.tutorialPanel.CloseControlsInfo();
        }
    }
}
