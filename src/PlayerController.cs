/*
 * Moves the player snake's rigidbody each physics step and hides targets standing between the
 * snake and the camera. While the game manager is in GAME or TUTORIAL state and the snake is
 * alive, the latest non-zero input becomes the heading. The velocity is set to that heading times
 * the snake's speed, and the head turns to face it. Separately, while the snake lives, a box is
 * swept toward the game camera, and eligible targets in the way are cloaked after last step's set
 * is uncloaked.
 */
using UnityEngine;

/// <summary>
/// There is a rigidbody and a boxcollider on the player. And there is an empty inside the player. Movement force and direction give to that empty transform
/// </summary>
public class PlayerController : MonoBehaviour
{

    #region Variables

    [Header("References")]
    public Snake playerSnake;

    private Rigidbody rgbd;
    /// <summary>
    /// Heading kept between steps, so the snake keeps going the same way when there is no input.
    /// </summary>
    public Vector3 lastDirection;
    private bool isInputDisabled;

    [Header("Detecting Objects")]

    private RaycastHit[] raycastHitArray = new RaycastHit[20];
    private int raycastHitCount;
    /// <summary>
    /// Targets cloaked in the previous step. It is sized like raycastHitArray, so the count can
    /// never pass 20.
    /// </summary>
    private Target[] targetArray = new Target[20];
    private int targetArrayCount;
    private Target tempTarget;

    [Header("Stopping")]

    private float stopTime;
    /// <summary>
    /// Set once speed has stayed under 0.2 for more than half a second, and cleared as soon as
    /// speed rises again.
    /// </summary>
    private bool isStop;

    #endregion

    #region Unity Methods

    private void Awake()
    {
        rgbd = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {
        // Each enable restarts from the head's current facing, with input allowed and the body
        // still.
        lastDirection = playerSnake.headParent.forward;

        //Disable input variable
        isInputDisabled = false;
        rgbd.velocity = Vector3.zero;
    }

    private void FixedUpdate()
    {
        if (GameManager.Instance.gameState == GameManager.GameState.GAME || GameManager.Instance.gameState == GameManager.GameState.TUTORIAL)
        {
            if (!playerSnake.isDead)
            {
                if (InputHandler.Get3DInput() != Vector3.zero)
                {
                    //If the input value is not 0 then change last direction
                    lastDirection = InputHandler.Get3DInput().normalized;
                }

                // Disabled input overrides new input by following the body's own motion; a zero
                // velocity gives a zero heading, so the snake then stays still.
                if (isInputDisabled) 
                {
                    lastDirection = rgbd.velocity.normalized;
                }

                // In FixedUpdate, Time.deltaTime returns the fixed timestep. Example: at 0.02 s
                // per step, 26 slow steps give 0.52 s and set isStop.
                if (rgbd.velocity.magnitude < 0.2f)
                {
                    //If snake is not moving
                    stopTime += Time.deltaTime;
                }
                else
                { 
                    //If snake is moving
                    stopTime = 0;
                    isStop = false;
                }

                if (!isStop && stopTime > .5f)
                {
                    isStop = true;
                }

                //Move the snake
                rgbd.velocity = lastDirection.normalized * playerSnake.movementSpeed;

                //Rotation
                playerSnake.headParent.LookAt(transform.position + lastDirection);
            }
        }

        // Runs in any game state while the snake is alive. Uncloaking first means only targets
        // still blocking the view stay cloaked.
        if (!playerSnake.isDead)
        {
            //Detection
            for (int i = 0; i < targetArrayCount; i++)
            {
                if (!targetArray[i].isEaten)
                {
                    targetArray[i].UnCloak();
                }
            }

            targetArrayCount = 0;

            // A box half the player's scale is swept from the player toward the camera over
            // exactly their distance, hitting only the target layer.
            raycastHitCount = Physics.BoxCastNonAlloc(transform.position, transform.localScale / 2, (GameManager.Instance.gameCamera.transform.position - transform.position).normalized, raycastHitArray, Quaternion.identity, Vector3.Distance(GameManager.Instance.gameCamera.transform.position, transform.position), GameManager.Instance.targetLayer);

            for (int i = 0; i < raycastHitCount; i++)
            {
                tempTarget = raycastHitArray[i].transform.GetComponent<Target>();

                if (tempTarget.canTransparent && !tempTarget.isEaten)
                {
                    tempTarget.Cloak();

                    targetArray[targetArrayCount] = tempTarget;
                    targetArrayCount++;
                }
            }
        }
    }

    #endregion

    #region Input Methods

    public void DisableInput()
    {
        isInputDisabled = true;
    }

    public void EnableInput()
    {
        isInputDisabled = false;
    }

    #endregion

    #region Movement Methods

    public void Stop()
    {
        rgbd.velocity = Vector3.zero;
    }

    public void GoForward()
    {
        lastDirection = playerSnake.headParent.forward;
        // Sets velocity at once instead of waiting for the next FixedUpdate.
        rgbd.velocity = lastDirection * playerSnake.movementSpeed;
    }

    #endregion

    #region Controller Methods

    public void OnGameStopped()
    {
        rgbd.velocity = Vector3.zero;
    }

    #endregion
}
