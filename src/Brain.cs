/*
 * Drives a computer-controlled snake. On a timed cadence it either wanders in a randomly perturbed
 * direction or picks a nearby Target and steers to waypoints at the four corners outside that
 * target's bounds. A movable trigger collider marks each waypoint and detects arrival. Update adds
 * frame time to stateTimer and makes a decision with MovementAI or TargetAI once stateTimer
 * reaches movementDecisionTimer; other methods set stateTimer just below that threshold to bring
 * the next decision forward. Each frame the heading is blended toward newDirection and drives the
 * Rigidbody velocity. A coroutine started on enable grants background score while the head is
 * unseen, and targets abandoned off screen are eaten directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Brain : MonoBehaviour
{
    /// <summary>
    /// Update sends Idle to MovementAI and Targeting to TargetAI on each decision; only TargetAI
    /// sets Targeting, and only while a target exists.
    /// </summary>
    public enum AIState
    {
        Idle,
        Targeting
    }

    public AIState state;

    public Snake ownerSnake;
    public Collider pointTrigger;
    /// <summary>
    /// Decision threshold in seconds for stateTimer. Setting stateTimer to movementDecisionTimer
    /// minus x schedules the next decision x seconds later, so x = 0 means the very next frame.
    /// </summary>
    public float movementDecisionTimer;
    /// <summary>
    /// Added to rotateLerpT per second of frame time, so a larger value turns faster; it is
    /// re-rolled by every SetNewDirection call.
    /// </summary>
    public float rotationSpeedFactor;
    /// <summary>
    /// Probability used twice: in SearchNewTarget to widen the waypoint margin, and in
    /// MultipleTargeting to eat extra neighbours.
    /// </summary>
    public float multipleTargetingChance;
    /// <summary>
    /// Winner, better and loser factors scale score in RandomScoreCoroutine and
    /// CalculateNewEatScore. Which one applies depends on failLevelId compared with the current
    /// level index, on versus mode and on the two better flags.
    /// </summary>
    public float winnerAIScoreFactor;
    public float betterAIScoreFactor;
    public float loserAIScoreFactor;
    /// <summary>
    /// direction is the smoothed heading actually used for velocity, and newDirection is the goal
    /// heading it blends toward.
    /// </summary>
    public Vector3 direction;
    public Vector3 newDirection;
    [HideInInspector] public int failLevelId;
    [HideInInspector] public bool isFirstBetter;
    [HideInInspector] public bool isSecondBetter;

    /// <summary>
    /// One of the four corner waypoints around the current target. reached = true means the point
    /// cannot be chosen by SetNewCurrentPoint.
    /// </summary>
    [System.Serializable]
    public class TargetPoint
    {
        public Vector3 position;
        public PointType type;
        /// <summary>
        /// Starts as true, so a new point cannot be chosen until SearchNewTarget clears the flag
        /// for a real target.
        /// </summary>
        public bool reached = true;

        public TargetPoint(PointType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Rejects the diagonally opposite corner of the current point, since the straight path
        /// between opposite corners crosses the target's box, and rejects points already reached.
        /// With a null current point only the reached flag matters.
        /// </summary>
        public bool IsSuitableAsNext(TargetPoint currentPoint)
        {
            if (currentPoint != null)
            {
                if (currentPoint.type == PointType.TopLeft && type == PointType.BottomRight)
                {
                    return false;
                }
                else if (currentPoint.type == PointType.TopRight && type == PointType.BottomLeft)
                {
                    return false;
                }
                else if (currentPoint.type == PointType.BottomLeft && type == PointType.TopRight)
                {
                    return false;
                }
                else if (currentPoint.type == PointType.BottomRight && type == PointType.TopLeft)
                {
                    return false;
                }
            }

            if (reached)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// In SetPositionOfPoint, Right means +x and Top means +z from the target's bounds centre.
    /// </summary>
    public enum PointType
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }

    private Target currentTarget = null;
    /// <summary>
    /// Reused buffer for the non-allocating overlap queries; hits beyond 30 are dropped. It is
    /// nulled before each query because OverlapSphereNonAlloc writes only as many slots as it
    /// finds.
    /// </summary>
    private Collider[] overlappedColliders = new Collider[30];
    private TargetPoint currentPoint = null;

    /// <summary>
    /// The same four point objects are reused for every target; their positions are recomputed per
    /// target and their reached flags act as the selection state.
    /// </summary>
    private List<TargetPoint> currentTargetPoints = null;
    /// <summary>
    /// Holds at most two points reached on the first pass; TargetAI revisits them oldest first when
    /// no fresh point is suitable.
    /// </summary>
    private List<TargetPoint> currentTargetPreviousPoints = null;
    private List<Collider> targetColliders = new List<Collider>();

    private float stateTimer;
    private float rotateLerpT = 0f;
    /// <summary>
    /// targetingTimer counts up from each reset, and Update abandons the target when it passes
    /// targetingDuration.
    /// </summary>
    private float targetingTimer = 0f;
    private float targetingDuration = 0f;
    /// <summary>
    /// Time spent moving slower than movementSpeed - 3 while chasing; at velocityDuration (1.5 s
    /// from Awake) the target is abandoned.
    /// </summary>
    private float velocityTimer = 0f;
    private float velocityDuration = 0f;
    /// <summary>
    /// Extra clearance added beyond the target's bounds when placing the corner waypoints.
    /// </summary>
    private float currentMargin;
    private Vector3 startDirection;
    private Vector3 lastDirection;
    private Vector3 lastNewDirection;
    private Vector3 lastPosition;
    private Rigidbody rgbd = null;
    private bool isOnEdge;
    private bool isTargetingPreviousPoints;
    /// <summary>
    /// Set after a target is abandoned, so the next MovementAI wanders instead of searching again
    /// at once.
    /// </summary>
    private bool skipTargetSearch;
    /// <summary>
    /// Set on arrival at a waypoint, so the next TargetAI keeps the current heading for one
    /// decision.
    /// </summary>
    private bool reachedToCurrentPoint;
    private Coroutine randomScoreCoroutine;
    private Transform thisTransform;
    private Target tempTarget;
    private Target randomTarget = null;
    private WaitForSeconds randomScoreWFS;
    private TargetPoint tempPoint;
    /// <summary>
    /// When true, visibility uses the game camera's frustum instead of Renderer.isVisible, and
    /// waypoints are drawn as debug lines.
    /// </summary>
    private bool showExtraScoringOnScene;

    private void Awake()
    {
        rgbd = GetComponent<Rigidbody>();
        // List order matters: when distances or angles tie in SetNewCurrentPoint, the earlier
        // entry wins.
        currentTargetPoints = new List<TargetPoint>();
        currentTargetPoints.Add(new TargetPoint(PointType.TopLeft));
        currentTargetPoints.Add(new TargetPoint(PointType.TopRight));
        currentTargetPoints.Add(new TargetPoint(PointType.BottomLeft));
        currentTargetPoints.Add(new TargetPoint(PointType.BottomRight));
        currentTargetPreviousPoints = new List<TargetPoint>();
        velocityDuration = 1.5f;
        thisTransform = transform;
    }

    private void OnEnable()
    {
        // The first decision comes 0.3 s into the GAME state instead of a full
        // movementDecisionTimer later.
        stateTimer = movementDecisionTimer - 0.3f;
        direction = ownerSnake.headParent.forward;
        ownerSnake.meshCollider.transform.rotation = Quaternion.identity;
        ownerSnake.meshCollider.transform.position = Vector3.zero;
        lastDirection = Vector3.zero;
        newDirection = direction;
        rotationSpeedFactor = Random.Range(GameManager.Instance.gameConfig.rotationSpeedFactorMin, GameManager.Instance.gameConfig.rotationSpeedFactorMax);
        state = AIState.Idle;
        rgbd.velocity = Vector3.zero;
        // Clears any targeting state left from a previous enable before the score coroutine
        // starts.
        ResetTargeting();
        randomScoreCoroutine = StartCoroutine(RandomScoreCoroutine());
    }

    private void OnDisable()
    {
        // OnEnable starts a fresh coroutine each time, so the old one must be stopped here.
        StopCoroutine(randomScoreCoroutine);
    }

    /// <summary>
    /// Zero-based index of the current level; for example, currentLevelCount 3 gives 2, which is
    /// compared with failLevelId.
    /// </summary>
    private int GetCurrentFailLevelId()
    {
        return GameManager.Instance.currentLevelCount - 1;
    }

    private IEnumerator RandomScoreCoroutine()
    {
        yield return new WaitUntil(() => GameManager.Instance.gameState == GameManager.GameState.GAME);
        // Initial random delay of 2 to 5 seconds, so rivals do not all score on the same frame.
        yield return new WaitForSeconds(Random.Range(2f, 5f));

        while (true)
        {
            if (GameManager.Instance.gameState == GameManager.GameState.GAME)
            {
                // Background points are only granted while this rival's head is off screen.
                // While it is visible, the check repeats every 0.5 s.
                if (!IsTargetOrSnakeVisible(null))
                {
                    // The interval grows with roundTimer. For example, roundTimer 60 with factors
                    // 0.05 and 0.1 gives an interval between 4 and 7 s. The same interval is the
                    // next wait, so the amount granted matches the time that passes.
                    float interval = Random.Range(1f + (GameManager.Instance.roundTimer * GameManager.Instance.gameConfig.AIRandomScoreIntervalMinFactor), 1f + (GameManager.Instance.roundTimer * GameManager.Instance.gameConfig.AIRandomScoreIntervalMaxFactor));

                    // When failLevelId indexes a level config, the snake is topped up toward that
                    // level's limitScoreForLoserAI; otherwise it gets a random amount.
                    if (failLevelId < GameManager.Instance.gameConfig.levelConfigList.Count)
                    {
                        float limitScoreForLoserAI = GameManager.Instance.gameConfig.levelConfigList[failLevelId].limitScoreForLoserAI;
                        
                        // No background score once this snake's score has reached the limit.
                        if (limitScoreForLoserAI > ownerSnake.score)
                        {
                            float scoreFactor = loserAIScoreFactor;
                            float roundTime = GameManager.Instance.roundTimer;
                            
                            // If this snake's fail level lies after the current one, the winner
                            // factor is used and the round times of levels current+1 through
                            // failLevelId are added. The remaining gap is then spread over more
                            // time; for example, current index 1 and failLevelId 3 add the round
                            // times of levels 2 and 3.
                            if(failLevelId > GetCurrentFailLevelId())
                            {
                                scoreFactor = winnerAIScoreFactor;
                                for (int i = GetCurrentFailLevelId() + 1; i <= failLevelId; i++)
                                {
                                    roundTime += GameManager.Instance.gameConfig.levelConfigList[i].roundTime;
                                }
                            }
                            
                            // Gap divided by time, times interval. For example, limit 1000, score
                            // 400, roundTime 60, interval 3 and all factors 1 give 600 / 60 * 3 =
                            // 30.
                            ownerSnake.AddEatScore((limitScoreForLoserAI - ownerSnake.score) / roundTime * interval * GameManager.Instance.gameConfig.loserAIRandomScoreFactor / GameManager.Instance.GetCurrentLevel().scoreFactor / scoreFactor, false, true);
                        }
                    }
                    else
                    {
                        float factor = GameManager.Instance.gameConfig.AIRandomScoreMinFactor;
                        
                        // From level 5 up to the configured level count, the lower bound of the
                        // random amount is doubled.
                        if (GameManager.Instance.currentLevelCount >= 5 && GameManager.Instance.currentLevelCount <= GameManager.Instance.gameConfig.levelConfigList.Count)
                        {
                            factor *= 2;
                        }
                        
                        ownerSnake.AddEatScore(Random.Range(GameManager.Instance.GetCurrentLevel().targetEatScoreMean * factor, GameManager.Instance.GetCurrentLevel().targetEatScoreMean * GameManager.Instance.gameConfig.AIRandomScoreMaxFactor), false, true);
                    }

                    randomScoreWFS = new WaitForSeconds(interval);
                }
                else
                {
                    // While the head is visible, no score is granted and the check repeats every
                    // 0.5 s.
                    randomScoreWFS = new WaitForSeconds(0.5f);
                }
            }
            else
            {
                // Outside the GAME state it polls at a random 2 to 5 s.
                randomScoreWFS = new WaitForSeconds(Random.Range(2f, 5f));
            }

            yield return randomScoreWFS;
        }
    }

    /// <summary>
    /// True when the given target, if any, or this snake's head renderer is seen.
    /// Renderer.isVisible counts any camera, including the editor scene view; with the flag set,
    /// only the game camera's frustum is tested.
    /// </summary>
    public bool IsTargetOrSnakeVisible(Target target = null)
    {
        if (showExtraScoringOnScene)
        {
            var planes = GeometryUtility.CalculateFrustumPlanes(GameManager.Instance.gameCamera);

            if ((target && GeometryUtility.TestPlanesAABB(planes, target.meshRenderer.bounds)) || GeometryUtility.TestPlanesAABB(planes, ownerSnake.headCube1Renderer.bounds))
            {
                return true;
            }

            return false;
        }

        return ((target && target.meshRenderer.isVisible) || ownerSnake.headCube1Renderer.isVisible);
    }

    /// <summary>
    /// After an unseen target is eaten, it may also eat up to count unseen targets within a radius
    /// that grows with level. For example, currentLevel 10 and count factor 0.3 allow 3. It reads
    /// currentTarget, so it must run before ResetTargeting clears that field.
    /// </summary>
    private void MultipleTargeting()
    {
        // Requires the difference between the level's round time and roundTimer to exceed the
        // configured start time, plus a random roll.
        if (GameManager.Instance.GetCurrentLevelRoundTime() - GameManager.Instance.roundTimer > GameManager.Instance.gameConfig.multipleTargetingStartTime && Random.value < multipleTargetingChance)
        {
            int count = (int)(ownerSnake.currentLevel * GameManager.Instance.gameConfig.multipleTargetsCountFactor);

            for (int i = 0; i < overlappedColliders.Length; i++)
            {
                overlappedColliders[i] = null;
            }

            Physics.OverlapSphereNonAlloc(currentTarget.thisTransform.position, ownerSnake.currentLevel * GameManager.Instance.gameConfig.multipleTargetingAreaFactor, overlappedColliders, GameManager.Instance.targetLayer);

            for (int i = 0; i < overlappedColliders.Length; i++)
            {
                if (count > 0 && overlappedColliders[i])
                {
                    var tempMultiTarget = overlappedColliders[i].GetComponent<Target>();

                    if (!IsTargetOrSnakeVisible(tempMultiTarget))
                    {
                        // Only targets whose first collider's x + z bounds are smaller than level
                        // times the snake's x scale can be eaten this way.
                        if ((tempMultiTarget.colliderArray[0].bounds.size.x + tempMultiTarget.colliderArray[0].bounds.size.z) < ownerSnake.currentLevel * ownerSnake.thisTransform.localScale.x)
                        {
                            ownerSnake.AddEatScore(tempMultiTarget.eatScore, false, true);
                            tempMultiTarget.Despawn(ownerSnake.equippedSkin.properties, showExtraScoringOnScene);
                            count--;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Optionally eats the current target first, but only if it is not already eaten and both it
    /// and the head are unseen. It then clears all targeting state; eating must come first because
    /// MultipleTargeting needs currentTarget.
    /// </summary>
    private void ResetTargeting(bool eatBeforeTargetChange = false)
    {
        if (eatBeforeTargetChange)
        {
            if (currentTarget != null)
            {
                if (!currentTarget.isEaten && !IsTargetOrSnakeVisible(currentTarget))
                {
                    ownerSnake.AddEatScore(currentTarget.eatScore, false, true);
                    currentTarget.Despawn(ownerSnake.equippedSkin.properties, showExtraScoringOnScene);
                    MultipleTargeting();
                }
            }
        }

        lastPosition = thisTransform.position;
        currentTarget = null;

        for (int i = 0; i < currentTargetPoints.Count; i++)
        {
            // Marking every point reached makes none of them selectable until a new target is
            // chosen.
            currentTargetPoints[i].reached = true;
        }

        isTargetingPreviousPoints = false;
        currentPoint = null;
        targetingTimer = 0f;
        targetingDuration = 0f;
        skipTargetSearch = false;
        reachedToCurrentPoint = false;
        currentTargetPreviousPoints.Clear();
        // Disabled so a stale waypoint cannot fire OnTriggerEnter.
        pointTrigger.enabled = false;
        velocityTimer = 0f;
        randomTarget = null;
    }

    private void Update()
    {
        if (!ownerSnake.isDead)
        {
            if (GameManager.Instance.gameState == GameManager.GameState.GAME)
            {
                stateTimer += Time.deltaTime;

                // Resetting to 0 gives a full interval before the next decision, unless the called
                // method moves stateTimer closer to the threshold.
                if (stateTimer >= movementDecisionTimer)
                {
                    stateTimer = 0f;

                    switch (state)
                    {
                        case AIState.Idle:
                            MovementAI();
                            break;
                        case AIState.Targeting:
                            TargetAI();
                            break;
                        default:
                            MovementAI();
                            break;
                    }

                    // isOnEdge affects only one search; it widens the SearchNewTarget radius from
                    // 30 to 50.
                    isOnEdge = false;
                }

                // Stuck check. A nonzero lastDirection means the snake has had a heading, and
                // speed below movementSpeed - 3 (for example 7 when speed is 10) for
                // velocityDuration abandons the target.
                if (lastDirection != Vector3.zero && currentTarget != null && rgbd.velocity.magnitude < ownerSnake.movementSpeed - 3f)
                {
                    velocityTimer += Time.deltaTime;

                    if (velocityTimer >= velocityDuration)
                    {
                        ResetTargeting(true);
                        state = AIState.Idle;
                        // The next decision comes 0.2 s later, and skipTargetSearch makes it a
                        // wander rather than a new search.
                        stateTimer = movementDecisionTimer - 0.2f;
                        skipTargetSearch = true;
                    }
                }
                else
                {
                    velocityTimer = 0f;
                }

                if (direction != Vector3.zero)
                {
                    // lastDirection always holds the last nonzero heading, used as the start of
                    // the next blend.
                    lastDirection = direction;
                }

                // lastNewDirection changes only in SetNewDirection, so after a new goal this stays
                // true every frame and each frame restarts the blend from the latest heading. The
                // heading then closes a fraction deltaTime × rotationSpeedFactor of the remaining
                // gap per frame; for example, factor 3 at 60 fps gives 5%.
                if (newDirection != lastNewDirection)
                {
                    if (direction == Vector3.zero)
                    {
                        startDirection = Vector3.zero;
                    }
                    else
                    {
                        startDirection = lastDirection;
                    }

                    rotateLerpT = 0f;
                }

                if (newDirection != Vector3.zero)
                {
                    if (rotateLerpT < 1f)
                    {
                        rotateLerpT += Time.deltaTime * rotationSpeedFactor;
                        // Movement stays on the horizontal plane, so the y parts are removed
                        // before and after the blend.
                        startDirection.y = 0;
                        startDirection.Normalize();
                        newDirection.y = 0;
                        newDirection.Normalize();
                        direction = Vector3.Lerp(startDirection, newDirection, rotateLerpT);
                        direction.y = 0;
                        direction.Normalize();
                    }
                }
                else
                {
                    // A zero goal stops the snake, since the velocity below becomes zero.
                    direction = Vector3.zero;
                }

                rgbd.velocity = direction.normalized * ownerSnake.movementSpeed;
                ownerSnake.headParent.LookAt(thisTransform.position + direction);
                targetingTimer += Time.deltaTime;

                if (currentTarget != null)
                {
                    // The target is abandoned when something else has eaten it or the time budget
                    // from SearchNewTarget runs out.
                    if (currentTarget.isEaten || targetingTimer >= targetingDuration)
                    {
                        ResetTargeting(true);
                        state = AIState.Idle;
                        stateTimer = movementDecisionTimer - 0.2f;
                        skipTargetSearch = true;
                    }
                }
            }
        }
        
        if (lastPosition != thisTransform.position)
        {
            lastPosition = thisTransform.position;
        }
    }

    /// <summary>
    /// One Idle decision: search for a target unless told to skip, then chase it at once or wander
    /// by perturbing the current heading.
    /// </summary>
    private void MovementAI()
    {
        if (skipTargetSearch)
        {
            skipTargetSearch = false;
        }
        else
        {
            SearchNewTarget();
        }
        
        if (currentTarget)
        {
            TargetAI();
        }
        else
        {
            SetNewDirection(GetRandomAroundDirection(direction));
        }
    }

    /// <summary>
    /// Resets targeting, eating the old target if it is unseen, then collects targets within 30
    /// units (50 after ReturnToMap). It walks them from a random start index with wraparound, so
    /// first-match picks vary between calls.
    /// </summary>
    private void SearchNewTarget()
    {
        ResetTargeting(true);
        targetColliders.Clear();

        for (int i = 0; i < overlappedColliders.Length; i++)
        {
            overlappedColliders[i] = null;
        }

        Physics.OverlapSphereNonAlloc(thisTransform.position, (isOnEdge ? 50 : 30), overlappedColliders, GameManager.Instance.targetLayer);

        for (int i = 0; i < overlappedColliders.Length; i++)
        {
            if (overlappedColliders[i])
            {
                targetColliders.Add(overlappedColliders[i]);
            }
        }

        float aiRandomValue = Random.value;
        // With no colliders the loop below runs zero times and no target is chosen.
        int startIndex = Random.Range(0, targetColliders.Count);

        for (int i = 0; i < targetColliders.Count; i++)
        {
            tempTarget = targetColliders[startIndex].GetComponent<Target>();

            // A target is rejected if it has no Target component, does not have exactly one
            // collider, or is closer than 5 units (0 at the start level). It is also rejected if
            // its x + z bounds exceed twice the snake's level times its x scale.
            bool isUnsuitable = !tempTarget || tempTarget.colliderArray == null || tempTarget.colliderArray.Length != 1 || (Vector3.Distance(tempTarget.thisTransform.position, thisTransform.position) < (ownerSnake.currentLevel == ownerSnake.tempLevel.startLevel ? 0f : 5f) || ownerSnake.currentLevel * ownerSnake.thisTransform.localScale.x * 2f < (tempTarget.colliderArray[0].bounds.size.x + tempTarget.colliderArray[0].bounds.size.z));

            if (!isUnsuitable)
            {
                if (currentTarget == null)
                {
                    currentTarget = tempTarget;

                    // Above the start level, a 50% roll takes the first suitable target in the
                    // rotated order and stops searching.
                    if (ownerSnake.currentLevel != ownerSnake.tempLevel.startLevel && aiRandomValue < 0.5f)
                    {
                        randomTarget = tempTarget;
                        break;
                    }
                }
                else if (Vector3.Distance(tempTarget.thisTransform.position, thisTransform.position) - (tempTarget.eatScore * 2) < Vector3.Distance(currentTarget.thisTransform.position, thisTransform.position) - (currentTarget.eatScore * 2))
                {
                    currentTarget = tempTarget;
                }
            }
            
            startIndex = startIndex == targetColliders.Count - 1 ? 0 : startIndex + 1;
        }

        if (randomTarget != null)
        {
            currentTarget = randomTarget;
        }

        if (currentTarget != null)
        {
            int layer = currentTarget.gameObject.layer;
            // The chosen target is moved to layer 0 for the sphere check and restored afterwards,
            // so the check does not count the target itself unless layer 0 is in targetLayer.
            currentTarget.gameObject.layer = 0;

            currentMargin = 0.5f;

            if (Random.value < multipleTargetingChance)
            {
                // The radius runs from 2 up to 2 + 8 × level progress; halfway between start and
                // max level it is 2 to 6. If any target lies within it, the margin becomes that
                // radius and the corners move further out.
                float overlapSphereRadius = Random.Range(2f, 2f + (Mathf.InverseLerp(ownerSnake.tempLevel.startLevel, ownerSnake.tempLevel.maxLevel, ownerSnake.currentLevel) * 8f));

                if (Physics.CheckSphere(currentTarget.thisTransform.position, overlapSphereRadius, GameManager.Instance.targetLayer))
                {
                    currentMargin = overlapSphereRadius;
                }
            }

            currentTarget.gameObject.layer = layer;

            for (int i = 0; i < currentTargetPoints.Count; i++)
            {
                // Clears the reached flags so all four corners become candidates for this target.
                currentTargetPoints[i].reached = false;
            }

            SetNewCurrentPoint();
            // Time budget is (distance + level) / speed + 2 × margin. For example, distance 20,
            // level 5, speed 10 and margin 0.5 give 2.5 + 1 = 3.5 s.
            targetingDuration = ((Vector3.Distance(currentTarget.thisTransform.position, thisTransform.position) + ownerSnake.currentLevel) / ownerSnake.movementSpeed) + (currentMargin * 2f);
        }
    }

    /// <summary>
    /// Places a corner diagonally outside the target's first collider bounds, offset by half the
    /// snake's scale plus the margin. Each corner uses a slightly different margin multiplier (1,
    /// 1.05, 1.15, 1.1). For example, centre at the origin, extents (2, _, 3), scale 1 and margin
    /// 0.5 put TopRight at (3, y, 4). It changes and returns the same instance.
    /// </summary>
    private TargetPoint SetPositionOfPoint(TargetPoint point)
    {
        if (currentTarget)
        {
            Bounds bounds = currentTarget.colliderArray[0].bounds;

            switch (point.type)
            {
                case PointType.TopRight:
                    point.position = bounds.center + new Vector3(bounds.extents.x + (ownerSnake.thisTransform.localScale.x / 2f) + currentMargin, 0f, bounds.extents.z + (ownerSnake.thisTransform.localScale.z / 2f) + currentMargin);
                    break;
                case PointType.TopLeft:
                    point.position = bounds.center + new Vector3(-bounds.extents.x - (ownerSnake.thisTransform.localScale.x / 2f) - (currentMargin * 1.05f), 0f, bounds.extents.z + (ownerSnake.thisTransform.localScale.z / 2f) + (currentMargin * 1.05f));
                    break;
                case PointType.BottomRight:
                    point.position = bounds.center + new Vector3(bounds.extents.x + (ownerSnake.thisTransform.localScale.x / 2f) + (currentMargin * 1.15f), 0f, -bounds.extents.z - (ownerSnake.thisTransform.localScale.z / 2f) - (currentMargin * 1.15f));
                    break;
                case PointType.BottomLeft:
                    point.position = bounds.center + new Vector3(-bounds.extents.x - (ownerSnake.thisTransform.localScale.x / 2f) - (currentMargin * 1.1f), 0f, -bounds.extents.z - (ownerSnake.thisTransform.localScale.z / 2f) - (currentMargin * 1.1f));
                    break;
                default:
                    break;
            }

            // Matching the snake's height puts the trigger where the snake's collider will pass
            // through it.
            point.position.y = thisTransform.position.y;
        }

        if (showExtraScoringOnScene)
        {
            Debug.DrawLine(point.position, point.position + (Vector3.up * 10f), Color.magenta, 0.1f);
        }

        return point;
    }

    /// <summary>
    /// Recomputes all corner positions, then takes the first suitable point. Among later suitable
    /// points it keeps the nearest one when there is no current point, or otherwise the one with
    /// the smallest angle from the heading. It returns false when none is suitable.
    /// </summary>
    private bool SetNewCurrentPoint()
    {
        tempPoint = null;
        
        if (currentTarget)
        {
            for (int i = 0; i < currentTargetPoints.Count; i++)
            {
                SetPositionOfPoint(currentTargetPoints[i]);
            }

            int index = 0;

            for (; index < currentTargetPoints.Count; index++)
            {
                if (currentTargetPoints[index].IsSuitableAsNext(currentPoint))
                {
                    tempPoint = currentTargetPoints[index];
                    break;
                }
            }

            // Continues after the found index, so tempPoint is non-null whenever this loop runs;
            // if nothing was found, index already equals Count.
            for (index++; index < currentTargetPoints.Count; index++)
            {
                if (currentTargetPoints[index].IsSuitableAsNext(currentPoint))
                {
                    if (currentPoint == null)
                    {
                        if (Vector3.Distance(thisTransform.position, currentTargetPoints[index].position) < Vector3.Distance(thisTransform.position, tempPoint.position))
                        {
                            tempPoint = currentTargetPoints[index];
                        }
                    }
                    else
                    {
                        if (Vector3.Angle(direction, currentTargetPoints[index].position - thisTransform.position) < Vector3.Angle(direction, tempPoint.position - thisTransform.position))
                        {
                            tempPoint = currentTargetPoints[index];
                        }
                    }
                }
            }
        }

        if (tempPoint != null)
        {
            currentPoint = tempPoint;
            lastPosition = thisTransform.position;
            SetPositionOfPoint(currentPoint);
            pointTrigger.transform.position = currentPoint.position;
            pointTrigger.enabled = true;
            return true;
        }
        else
        {
            currentPoint = null;
            return false;
        }
    }

    /// <summary>
    /// Runs every frame while chasing: the stateTimer values set here and in SetNewDirection
    /// (duration 0) leave it at the threshold, so Update decides again on the next frame.
    /// </summary>
    private void TargetAI()
    {
        stateTimer = movementDecisionTimer;

        if (currentTarget)
        {
            if (currentPoint == null || currentPoint.reached)
            {
                if (!SetNewCurrentPoint())
                {
                    // With no fresh corner and no stored previous point, the target is abandoned;
                    // it is eaten if unseen.
                    if (currentTargetPreviousPoints.Count == 0)
                    {
                        ResetTargeting(true);
                        state = AIState.Idle;
                        stateTimer = movementDecisionTimer - 0.2f;
                        skipTargetSearch = true;
                        return;
                    }

                    isTargetingPreviousPoints = true;
                    // Falls back to the oldest stored point and reopens it, and
                    // isTargetingPreviousPoints stops arrivals being stored again.
                    currentPoint = currentTargetPreviousPoints[0];
                    currentTargetPreviousPoints.RemoveAt(0);
                    SetPositionOfPoint(currentPoint);
                    pointTrigger.transform.position = currentPoint.position;
                    pointTrigger.enabled = true;
                    currentPoint.reached = false;
                    lastPosition = thisTransform.position;
                }
            }
            else
            {
                // Positions are refreshed each frame, in case the target's bounds move.
                SetPositionOfPoint(currentPoint);
                pointTrigger.transform.position = currentPoint.position;
                pointTrigger.enabled = true;
            }

            if (!reachedToCurrentPoint)
            {
                // A new rotation speed is rolled per call, so the approach curve varies from frame
                // to frame.
                SetNewDirection(currentPoint.position - thisTransform.position, 0f, false, Random.Range(GameManager.Instance.gameConfig.rotationSpeedFactorMin, GameManager.Instance.gameConfig.rotationSpeedFactorMax));
            }
            else
            {
                reachedToCurrentPoint = false;
            }

            state = AIState.Targeting;
        }
        else
        {
            state = AIState.Idle;
        }
    }

    /// <summary>
    /// Scales an eat score by one factor and rounds the result toward zero to a multiple of 10. For
    /// example, 57 × 1.5 = 85.5 gives 80. In the FinishFirstToSixtyThousand mode the factor becomes
    /// 0 when the scaled score would reach the player's score or the level limit.
    /// </summary>
    public int CalculateNewEatScore(float eatScore)
    {
        float factor = 1f;

        if (GameManager.Instance.IsVersusMode())
        {
            factor = betterAIScoreFactor;
        }
        else if (failLevelId <= GetCurrentFailLevelId())
        {
            float tempScore = eatScore * loserAIScoreFactor;

            if ((GameManager.Instance.gameType == GameManager.GameType.FinishFirstToSixtyThousand) && (ownerSnake.score + tempScore >= GameManager.Instance.player.score))
            {
                factor = 0f;
            }
            else
            {
                factor = loserAIScoreFactor;
            }
        }
        else
        {
            // betterAISettingsOfLevels is indexed by the current level index, so it must hold an
            // entry for every level played.
            if (isFirstBetter && (GameManager.Instance.betterAISettingsOfLevels[GetCurrentFailLevelId()] == GameManager.BetterAISetting.SINGLE))
            {
                factor = betterAIScoreFactor;
            }
            else if (isSecondBetter && (GameManager.Instance.betterAISettingsOfLevels[GetCurrentFailLevelId()] == GameManager.BetterAISetting.DOUBLE))
            {
                factor = betterAIScoreFactor;
            }
            else if (failLevelId < GameManager.Instance.gameConfig.levelConfigList.Count)
            {
                float tempScore = eatScore * winnerAIScoreFactor;
                float limitScore = GameManager.Instance.gameConfig.levelConfigList[failLevelId].limitScoreForLoserAI;

                if ((GameManager.Instance.gameType == GameManager.GameType.FinishFirstToSixtyThousand) && (ownerSnake.score + tempScore >= limitScore))
                {
                    factor = 0f;
                }
                else
                {
                    factor = winnerAIScoreFactor;
                }
            }
            else
            {
                factor = winnerAIScoreFactor;
            }
        }

        float newScore = eatScore * factor;
        float remain = newScore % 10f;
        
        return (int) (newScore - remain);
    }

    /// <summary>
    /// Arrival at the waypoint: the point is closed and the next decision is scheduled within 0 to
    /// 0.05 s. During the first pass at most two reached points are stored for later fallback.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other == pointTrigger)
        {
            pointTrigger.enabled = false;
            currentPoint.reached = true;
            reachedToCurrentPoint = true;
            stateTimer = movementDecisionTimer - Random.Range(0f, .05f);

            if (!isTargetingPreviousPoints)
            {
                if (currentTargetPreviousPoints.Count < 2)
                {
                    currentTargetPreviousPoints.Add(currentPoint);
                }
            }
        }
    }

    /// <summary>
    /// Only targets with a collider count other than one are handled; such targets are never chosen
    /// by SearchNewTarget. Visible ones make the snake turn roughly backwards without eating. An
    /// unseen one may be eaten at a 10% chance once the snake is at least halfway from start to max
    /// level (for example, start 2 and max 10 give 6); otherwise the snake turns away.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.CompareTag("Target"))
        {
            if (collision.collider.GetComponent<Target>().colliderArray.Length != 1)
            {
                if (IsTargetOrSnakeVisible(collision.collider.GetComponent<Target>()))
                {
                    ResetTargeting();
                    state = AIState.Idle;
                    var randomDir = GetRandomAroundDirection(-direction);
                    // The heading snaps at once when the flag is set or the head is unseen, and
                    // the next decision comes 1 s later.
                    SetNewDirection(randomDir, 1f, (showExtraScoringOnScene || !ownerSnake.headCube1Renderer.isVisible), 0f);
                }
                else
                {
                    if (ownerSnake.currentLevel >= ownerSnake.tempLevel.startLevel + ((ownerSnake.tempLevel.maxLevel - ownerSnake.tempLevel.startLevel) / 2) && Random.value < .1f)
                    {
                        ownerSnake.AddEatScore(collision.collider.GetComponent<Target>().eatScore, false, true);
                        collision.collider.GetComponent<Target>().Despawn(ownerSnake.equippedSkin.properties, showExtraScoringOnScene);
                    }
                    else
                    {
                        ResetTargeting(true);
                        state = AIState.Idle;
                        var randomDir = GetRandomAroundDirection(-direction);
                        SetNewDirection(randomDir, 1f, (showExtraScoringOnScene || !ownerSnake.headCube1Renderer.isVisible), 0f);
                    }
                }
            }
        }
        else if (collision.gameObject.CompareTag("TopEdge"))
        {
            // Each edge forces one component of the heading to point back inside, applies it at
            // once, and holds it for 2.5 to 5 s before the next decision.
            state = AIState.Idle;
            newDirection = direction;
            newDirection.z = -Mathf.Abs(newDirection.z);
            newDirection.Normalize();
            SetNewDirection(newDirection, Random.Range(2.5f, 5f), true);
        }
        else if (collision.gameObject.CompareTag("BottomEdge"))
        {
            state = AIState.Idle;
            newDirection = direction;
            newDirection.z = Mathf.Abs(newDirection.z);
            newDirection.Normalize();
            SetNewDirection(newDirection, Random.Range(2.5f, 5f), true);
        }
        else if (collision.gameObject.CompareTag("LeftEdge"))
        {
            state = AIState.Idle;
            newDirection = direction;
            newDirection.x = Mathf.Abs(newDirection.x);
            newDirection.Normalize();
            SetNewDirection(newDirection, Random.Range(2.5f, 5f), true);
        }
        else if (collision.gameObject.CompareTag("RightEdge"))
        {
            state = AIState.Idle;
            newDirection = direction;
            newDirection.x = -Mathf.Abs(newDirection.x);
            newDirection.Normalize();
            SetNewDirection(newDirection, Random.Range(2.5f, 5f), true);
        }
    }

    private Vector3 GetRandomDirection()
    {
        // x and z come from two separate samples and are not normalized here; SetNewDirection
        // normalizes them.
        return new Vector3(Random.onUnitSphere.x, 0f, Random.onUnitSphere.z);
    }

    private Vector3 GetRandomAroundDirection(Vector3 direction)
    {
        // Adds up to 0.5 per axis to the given heading; a zero heading yields a fully random one.
        return (direction != Vector3.zero) ? direction + new Vector3(Random.onUnitSphere.x / 2f, 0f, Random.onUnitSphere.z / 2f) : GetRandomDirection();
    }

    /// <summary>
    /// Storing the previous goal lets Update detect the change. By default the next decision comes
    /// level × 0.01 to 0.02 s later; for example, level 20 gives 0.2 to 0.4 s.
    /// </summary>
    private void SetNewDirection(Vector3 directionToSet, bool setImmediately = false)
    {
        lastNewDirection = newDirection;
        newDirection = directionToSet;
        newDirection.Normalize();

        if (setImmediately)
        {
            direction = newDirection;
        }

        rotationSpeedFactor = Random.Range(GameManager.Instance.gameConfig.rotationSpeedFactorMin, GameManager.Instance.gameConfig.rotationSpeedFactorMax);
        stateTimer = movementDecisionTimer - Random.Range(ownerSnake.currentLevel * 0.01f, ownerSnake.currentLevel * 0.02f);
    }

    /// <summary>
    /// Overrides the rolled rotation speed when rotationLerp &gt; 0, and replaces the schedule set
    /// by the inner call with duration.
    /// </summary>
    private void SetNewDirection(Vector3 directionToSet, float duration, bool setImmediately = false, float rotationLerp = 0f)
    {
        SetNewDirection(directionToSet, setImmediately);

        if (rotationLerp > 0f)
        {
            rotationSpeedFactor = rotationLerp;
        }

        stateTimer = movementDecisionTimer - duration;
    }

    private void ReturnToMap(Vector3 directionToTurn)
    {
        // Nudges the heading by up to a third per axis, turns in the faster half of the rotation
        // speed range, and sets isOnEdge so the next search uses radius 50.
        var randomSphere = Random.onUnitSphere / 3f;

        directionToTurn = directionToTurn.normalized + new Vector3(randomSphere.x, 0f, randomSphere.z);
        SetNewDirection(directionToTurn, Random.Range(2.5f, 5f), false, Random.Range((GameManager.Instance.gameConfig.rotationSpeedFactorMax + GameManager.Instance.gameConfig.rotationSpeedFactorMin) / 2f, GameManager.Instance.gameConfig.rotationSpeedFactorMax));
        isOnEdge = true;
    }

    /// <summary>
    /// Update sets the velocity again on the next frame in the GAME state while the snake is alive.
    /// </summary>
    public void Stop()
    {
        rgbd.velocity = Vector3.zero;
    }

    public void OnGameStopped()
    {
        rgbd.velocity = Vector3.zero;
    }
}
