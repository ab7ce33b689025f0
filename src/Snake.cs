using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using System;

public class Snake : MonoBehaviour
{
    [System.Serializable]
    public class JointPoint
    {
        public List<int> orderNumberList = new List<int>();
    }

    public PlayerController pController;
    public int id;
    public int currentLevel;
    public int score;
    public TextMeshPro nameText;
    public TextMeshPro scoreText;
    public MeshRenderer headCube1Renderer;
    public MeshRenderer meshColliderRenderer;
    public SpriteRenderer badgeSpriteRenderer;

    [HideInInspector]
    public Material snakeMaterial;
    [HideInInspector]
    public Material meshColliderMaterial;

    public Transform headParent;
    public Transform headModelParent;
    [HideInInspector]
    public Transform thisTransform;
    public MeshCollider meshCollider;
    public GameObject goldCrown;
    public GameObject silverCrown;
    public GameObject bronzeCrown;
    public GameObject skullIcon;
    private MeshFilter meshColliderFilter;
    public bool isDead;
    private GameObject tempObject;
    public Collider thisCollider;
    public Collider headTriggerCollider;

    public Brain enemyBrain;

    public string snakeName;

    private Transform parentTransform;

    [HideInInspector]
    public SkinController equippedSkin;
    [HideInInspector]
    public float currentGapTime, movementSpeed, gapOverTime, totalFreeModePercentage;
    [HideInInspector]
    public int defaultSkinPropertyIndex;
    private float respawnTimer;
    private float bodyGainPoint;
    private Triangulator triangulator;
    private Mesh mesh, mesh2, mesh3, combineMesh;
    public bool isGhost;
    [HideInInspector]
    public bool isStartingFromRevive;
    [HideInInspector]
    public bool isSkippedLevel;
    private Target ghostTarget;
    private int eatenObjectCount;
    private float gainFreeModePercentage;
    private MeshRenderer goldCrownMeshRenderer, silverCrownMeshRenderer, bronzeCrownMeshRenderer;
    private SkinController defaultSkin;

    private SnakeArrowIndicator tempSnakeArrowIndicator;
    private InGameLeaderboardItem tempLeaderboardItem;

    private Transform headModel;
    private Animator headAnimator;

    [HideInInspector]
    public GameManager.Level tempLevel;
    public DieReason dieReason;
    public enum DieReason
    {
        GAME_FINISHED,
        REVIVE,
        NEXT_LEVEL,
        ELIMINATED
    }

    private Sequence movementSequence;
    private SnakeBody tempSnakeBody;

    private Coroutine respawnCoroutine;

    private Transform tempSpawnPoint;

    public List<SnakeBody> bodyParts = new List<SnakeBody>();
    public List<Vector3> jointPointPosList = new List<Vector3>();
    public List<JointPoint> jointPointList = new List<JointPoint>();
    private List<int> bodyPartOrderList = new List<int>();
    private CombineInstance[] combineInstance = new CombineInstance[3];

    private Collider[] overlapColliderArray;
    private JointPoint tempJointPoint;
    private JointPoint newJointPoint;
    private SnakeBody tempCollidedSnakeBody;
    private int tempOrderNumber;
    private int tempIndex;
    private int colliderArrayLength;
    private int jointPointListIndex;
    private int modTwoIndex;
    private Vector2[] vertices2D;
    private Vector3[] vertices;
    private int[] indices;

    private string alphaString = "_Alpha";
    private float alpha;
    private Tween meshTween;

    private Coroutine eatCoroutine;
    private int totalEatScore;

    private int tempPlayerScore;
    private List<int> eatScoreList = new List<int>();
    private Coroutine gainScoreCoroutine;
    private float minGainScoreForScale = 5f, maxGainScoreForScale = 100f;
    private int scoreListLimit = 20;
    private float gainScoreSpawnTime;
    private int minFontSize = 70, maxFontSize = 200, percentageFontSize = 130;
    private float fontSizeRatio;
    private Vector3 gainScoreFirstPos = new Vector3(0, 150, 0);
    private int fakeBodyPartCount;
    private Color whiteTransparentColor = new Color(1f, 1f, 1f, 0f);

    private void Awake()
    {
        thisTransform = transform;
        pController = GetComponent<PlayerController>();
        enemyBrain = GetComponent<Brain>();
        parentTransform = transform.parent;
        isDead = true;
        meshColliderFilter = meshCollider.GetComponent<MeshFilter>();
        triangulator = new Triangulator();
        mesh = new Mesh();
        mesh2 = new Mesh();
        mesh3 = new Mesh();
        combineMesh = new Mesh();
        goldCrownMeshRenderer = goldCrown.GetComponent<MeshRenderer>();
        silverCrownMeshRenderer = silverCrown.GetComponent<MeshRenderer>();
        bronzeCrownMeshRenderer = bronzeCrown.GetComponent<MeshRenderer>();
        defaultSkin = GameManager.Instance.skinsList.Find(x => x.isDefaultSkin);
    }

    void OnEnable()
    {
        if (isGhost)
        {
            SetSnakeSkin(defaultSkin, 0);
        }

        ResetValues(dieReason);
    }

    void ResetValues(DieReason dieReason)
    {
        eatCoroutine = null;
        currentGapTime = 0f;

        if (pController == null)
        {
            headParent.localRotation = parentTransform.localRotation;
            parentTransform.localRotation = Quaternion.identity;
        }

        if (!isGhost)
        {
            thisCollider.enabled = true;
        }
        thisTransform.localPosition = Vector3.zero;
        meshCollider.transform.position = Vector3.zero;
        meshCollider.gameObject.SetActive(false);

        tempLevel = GameManager.Instance.GetCurrentLevel();
        overlapColliderArray = new Collider[tempLevel.maxLevel * 2];

        goldCrownMeshRenderer.material.SetFloat(alphaString, 1f);
        silverCrownMeshRenderer.material.SetFloat(alphaString, 1f);
        bronzeCrownMeshRenderer.material.SetFloat(alphaString, 1f);

        if (dieReason == DieReason.GAME_FINISHED)
        {
            isStartingFromRevive = false;
            score = 0;
        }
        else if (dieReason == DieReason.REVIVE)
        {
            isStartingFromRevive = true;
            if (!GameManager.Instance.IsInEliminationVersusMode())
            {
                UIManager.Instance.gamePanel.StartRevivedTextAnim(snakeName, equippedSkin.properties.targetEatMaterial.color);
            }
        }

        eatenObjectCount = 0;
        totalFreeModePercentage = 0f;

        bodyParts.Clear();

        currentLevel = tempLevel.startLevel;
        SetScale();
        CreateNewBodyParts(0, currentLevel, 0);
        isDead = false;

        if (pController != null)
        {
            GameManager.Instance.cameraController.ChangeZoom(currentLevel);

            if (gainScoreCoroutine != null)
            {
                StopCoroutine(gainScoreCoroutine);
            }
        }

        for (int i = 0; i < thisTransform.childCount; i++)
        {
            thisTransform.GetChild(i).gameObject.SetActive(true);
        }

        SetMovementSpeed();
        SetGapOverTime();
        DisableCrown();
        DisableSkull();

        if (!isGhost)
        {
            UpdateScoreText();
            StartCoroutine(SetBadge());

            if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE || GameManager.Instance.gameState== GameManager.GameState.TUTORIAL)
            {
                scoreText.gameObject.SetActive(false);
            }
            else
            {
                scoreText.gameObject.SetActive(true);
            }
        }
    }

    public void GhostReset()
    {
        for (int i = 0; i < bodyParts.Count; i++)
        {
            PoolManager.Instance.Despawn(GameManager.BodyPartPoolName, bodyParts[i].gameObject);
        }
        bodyParts.Clear();

        currentLevel = GameManager.Instance.player.currentLevel;
        SetScale();
        CreateNewBodyParts(0, currentLevel, 0);

        headTriggerCollider.enabled = true;
    }

    public void SetGhostTarget(Target target)
    {
        ghostTarget = target;
    }

    public void EatTargetWithGhost()
    {
        ghostTarget.EatWithGhost();

        headTriggerCollider.enabled = false;

        GameManager.Instance.tutorialLines.loopStartFinishCounter++;

        if(GameManager.Instance.tutorialLines.loopStartFinishCounter == 1 && !SaveManager.Instance.state.isTutorialFinished)
        {
            GameManager.Instance.tutorialLines.targetIndicator.gameObject.SetActive(true);
            UIManager.Instance.tutorialPanel.TutorialTextOpenAnim();
            UIManager.Instance.tutorialPanel.OpenControlsInfo();
        }
    }

    public void ResetTargetForGhost()
    {
        ghostTarget.ResetForGhost();
    }

    public void SetGhostScale()
    {
        for (int i = 0; i < bodyParts.Count; i++)
        {
            bodyParts[i].SetGhostScale();
        }
    }

    void ResetValuesForRespawn()
    {
        for (int i = 0; i < thisTransform.childCount; i++)
        {
            thisTransform.GetChild(i).gameObject.SetActive(true);
        }

        eatCoroutine = null;
        currentGapTime = 0f;
        thisTransform.localPosition = Vector3.zero;
        meshCollider.transform.position = Vector3.zero;
        meshCollider.gameObject.SetActive(false);

        bodyParts.Clear();
        CreateNewBodyParts(0, currentLevel, 0);

        SetScale();
        isDead = false;

        if (gainScoreCoroutine != null)
        {
            StopCoroutine(gainScoreCoroutine);
        }

        if (!isGhost)
        {
            StartCoroutine(SetBadge());
        }
    }

    private void FixedUpdate()
    {
        if (isGhost || ((GameManager.Instance.gameState == GameManager.GameState.GAME || GameManager.Instance.gameState == GameManager.GameState.TUTORIAL) && !isDead))
        {
            currentGapTime += Time.deltaTime;

            if (currentGapTime / gapOverTime > 1f)
            {
                currentGapTime = Time.deltaTime;

                for (int i = 0; i < bodyParts.Count; i++)
                {
                    bodyParts[i].SetTargetPos();
                }
            }

            for (int i = 0; i < bodyParts.Count; i++)
            {
                bodyParts[i].CustomFixedUpdate(Time.deltaTime);
            }
        }
    }

    public void SetSnakeSkin(SkinController skinController, int defaultSkinPropertyIndex)
    {
        if (headModel != null)
        {
            SkinPoolManager.Instance.Despawn(equippedSkin.UUID, headModel.gameObject);
        }
        equippedSkin = skinController;
        this.defaultSkinPropertyIndex = defaultSkinPropertyIndex;
        headModel = SkinPoolManager.Instance.Spawn(skinController.UUID, headModelParent).transform;
        headModel.localPosition = Vector3.zero;
        headModel.localScale = Vector3.one;
        headModel.localRotation = Quaternion.identity;
        headAnimator = headModel.GetComponentInChildren<Animator>();

        if (meshColliderMaterial != null)
        {
            Destroy(meshColliderMaterial);
        }

        if (skinController.isDefaultSkin)
        {
            headModel.GetChild(0).GetComponent<MeshRenderer>().material = GameManager.Instance.snakeProperties[defaultSkinPropertyIndex].snakeMaterial;
            meshColliderMaterial = new Material(GameManager.Instance.snakeProperties[defaultSkinPropertyIndex].meshColliderMaterial);
        }
        else
        {
            meshColliderMaterial = new Material(equippedSkin.properties.meshColliderMaterial);
        }

        meshColliderMaterial.SetFloat("_FadeSpeed", 1f / GameManager.Instance.gameConfig.meshFadeOutTime);
        meshColliderRenderer.material = meshColliderMaterial;

        if (isGhost)
        {
            snakeMaterial = headCube1Renderer.material;
        }
        else
        {
            if (skinController.isDefaultSkin)
            {
                snakeMaterial = GameManager.Instance.snakeProperties[defaultSkinPropertyIndex].snakeMaterial;
                nameText.color = GameManager.Instance.snakeProperties[defaultSkinPropertyIndex].targetEatMaterial.color;
            }
            else
            {
                snakeMaterial = equippedSkin.properties.snakeMaterial;
                nameText.color = equippedSkin.properties.targetEatMaterial.color;
            }
            scoreText.color = nameText.color;
        }

        for (int i = 0; i < bodyParts.Count; i++)
        {
            bodyParts[i].SetMeshAndMaterial(skinController.cubeMesh, snakeMaterial);
        }
    }

    void SetMovementSpeed()
    {
        movementSpeed = tempLevel.firstSpeed - ((currentLevel - tempLevel.startLevel) * tempLevel.movementSpeedDifference);
    }

    void Boost(int eatenObjectCount = 0)
    {
        if (movementSequence != null)
        {
            movementSequence.Kill(false);
        }

        SetMovementSpeed();

        if (eatenObjectCount > 0)
        {
            if (eatenObjectCount > GameManager.Instance.gameConfig.maxEatenObjectCountForAcceleration)
            {
                eatenObjectCount = GameManager.Instance.gameConfig.maxEatenObjectCountForAcceleration;
            }

            float accelerationTime = GameManager.Instance.gameConfig.snakeMinEatSpeedTime + ((GameManager.Instance.gameConfig.snakeEatAccelerationFactor - GameManager.Instance.gameConfig.snakeMinEatSpeedTime) / (GameManager.Instance.gameConfig.maxEatenObjectCountForAcceleration - 1)) * (eatenObjectCount - 1);
            float tempMovementSpeed = movementSpeed;
            float tempAccelerationSpeed = movementSpeed * GameManager.Instance.gameConfig.snakeEatAccelerationFactor;

            movementSequence = DOTween.Sequence().Append(DOTween.To(() => movementSpeed, x => movementSpeed = x, tempAccelerationSpeed, GameManager.Instance.gameConfig.snakeAccelerationTime))
                .Append(DOTween.To(() => movementSpeed, x => movementSpeed = x, tempMovementSpeed, accelerationTime - GameManager.Instance.gameConfig.snakeAccelerationTime).SetDelay(GameManager.Instance.gameConfig.snakeAccelerationTime));
        }
    }

    private IEnumerator SetBadge()
    {
        yield return null;

        if(!SaveManager.Instance.state.isTutorialFinished)
        {
            badgeSpriteRenderer.gameObject.SetActive(false);

            yield break;
        }

        nameText.ForceMeshUpdate();
        badgeSpriteRenderer.transform.localPosition = new Vector3(-nameText.textBounds.size.x / 2f - 1.1f, badgeSpriteRenderer.transform.localPosition.y, badgeSpriteRenderer.transform.localPosition.z);

        if (pController != null)
        {
            badgeSpriteRenderer.sprite = GameManager.Instance.gameConfig.badgeQuestList[SaveManager.Instance.state.equippedBadgeIndex].badgeInGameSprite;
        }
        else
        {
            int random = UnityEngine.Random.Range(0, 10);

            if (random < 7)
            {
                badgeSpriteRenderer.sprite = GameManager.Instance.gameConfig.badgeQuestList[UnityEngine.Random.Range(0, GameManager.Instance.gameConfig.badgeQuestList.Count)].badgeInGameSprite;
            }
            else
            {
                if (GameManager.Instance.currentLevelCount < 15)
                {
                    badgeSpriteRenderer.sprite = GameManager.Instance.gameConfig.badgeQuestList[UnityEngine.Random.Range(GameManager.Instance.currentLevelCount, GameManager.Instance.gameConfig.badgeQuestList.Count)].badgeInGameSprite;
                }
                else
                {
                    badgeSpriteRenderer.sprite = GameManager.Instance.gameConfig.badgeQuestList[UnityEngine.Random.Range(15, GameManager.Instance.gameConfig.badgeQuestList.Count)].badgeInGameSprite;
                }
            }
        }

        badgeSpriteRenderer.gameObject.SetActive(true);
    }

    void CreateNewBodyParts(int orderIndex, int normalBodyPartCount, int fakeBodyPartCount)
    {
        if (fakeBodyPartCount > 10)
        {
            fakeBodyPartCount = 10;
        }

        for (int i = 0; i < normalBodyPartCount + fakeBodyPartCount; i++)
        {
            tempObject = PoolManager.Instance.Spawn(GameManager.BodyPartPoolName, parentTransform);
            tempObject.transform.localPosition = thisTransform.localPosition - headParent.forward * thisTransform.localScale.x / 0.9f;
            tempObject.transform.LookAt(headParent);
            tempSnakeBody = tempObject.GetComponent<SnakeBody>();
            bodyParts.Add(tempSnakeBody);

            if (i >= normalBodyPartCount)
            {
                tempSnakeBody.SetBodyPart(orderIndex + i, i, true, true);
            }
            else
            {
                tempSnakeBody.SetBodyPart(orderIndex + i, i, false, true);
            }
        }
    }

    public void RemoveBodyPart(GameObject bodyPartObject, int bodyPartIndex)
    {
        bodyParts.RemoveAt(bodyPartIndex);

        for (int i = bodyPartIndex; i < bodyParts.Count; i++)
        {
            bodyParts[i].myOrder--;
        }

        PoolManager.Instance.Despawn(GameManager.BodyPartPoolName, bodyPartObject);
    }

    void SetScale()
    {
        float scaleFactor = tempLevel.firstScale - (currentLevel - tempLevel.startLevel) * tempLevel.snakeBodyScaleDifference;

        thisTransform.localScale = Vector3.one * scaleFactor;
        thisTransform.localPosition = new Vector3(thisTransform.localPosition.x, scaleFactor / 2, thisTransform.localPosition.z);
    }

    public void OnGameEnded(bool resetZoom = false, DieReason dieReason = DieReason.GAME_FINISHED)
    {
        if (pController != null && resetZoom)
        {
            int menuLevelId = 4;
            thisTransform.position = GameManager.Instance.GetRandomCameraMenuPos(menuLevelId);
            GameManager.Instance.cameraController.ResetZoom(menuLevelId);
        }

        Die(false, dieReason);
    }

    public void Die(bool canRespawn, DieReason dieReason)
    {
        isDead = true;
        GameManager.Instance.pNames.Add(snakeName);

        if (respawnCoroutine != null)
        {
            StopCoroutine(respawnCoroutine);
        }

        if (meshTween != null)
        {
            meshTween.Kill(false);
        }
        meshCollider.gameObject.SetActive(false);

        for (int i = 0; i < bodyParts.Count; i++)
        {
            PoolManager.Instance.Despawn(GameManager.BodyPartPoolName, bodyParts[i].gameObject);
        }

        bodyParts.Clear();

        if (canRespawn)
        {
            respawnCoroutine = StartCoroutine(Respawn());
        }
        else
        {
            this.dieReason = dieReason;

            if (dieReason == DieReason.GAME_FINISHED)
            {
                if (GameManager.Instance.snakeList.Contains(this))
                {
                    GameManager.Instance.snakeList.Remove(this);
                }

                if (GameManager.Instance.listedIds.Contains(id))
                {
                    GameManager.Instance.listedIds.Remove(id);
                }

                if (pController == null)
                {
                    PoolManager.Instance.Despawn(GameManager.SnakePoolName, parentTransform.gameObject);

                    tempSnakeArrowIndicator = GameManager.Instance.snakeArrowIndicatorList.Find(x => x.mySnake.id == id);

                    if (tempSnakeArrowIndicator != null)
                    {
                        GameManager.Instance.snakeArrowIndicatorList.Remove(tempSnakeArrowIndicator);
                        PoolManager.Instance.Despawn(GameManager.SnakeArrowIndicatorPoolName, tempSnakeArrowIndicator.gameObject);
                    }

                    tempLeaderboardItem = GameManager.Instance.leaderboardItemList.Find(x => x.mySnake.id == id);

                    if (tempLeaderboardItem != null)
                    {
                        GameManager.Instance.leaderboardItemList.Remove(tempLeaderboardItem);
                        PoolManager.Instance.Despawn(GameManager.InGameLeaderboardItemPoolName, tempLeaderboardItem.gameObject);
                    }
                }
            }
            else
            {
                if (pController == null)
                {
                    parentTransform.gameObject.SetActive(false);
                }
            }

            if (pController != null)
            {
                parentTransform.gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator Respawn()
    {
        for (int i = 0; i < thisTransform.childCount; i++)
        {
            thisTransform.GetChild(i).gameObject.SetActive(false);
        }

        respawnTimer = GameManager.Instance.gameConfig.respawnCooldown;

        if (pController != null)
        {
            pController.Stop();
            UIManager.Instance.gamePanel.ActiveRespawnTimerText(true);
        }
        else
        {
            enemyBrain.Stop();
        }

        while (respawnTimer > 0f)
        {
            respawnTimer -= Time.deltaTime;
            yield return null;

            if (pController != null)
            {
                UIManager.Instance.gamePanel.SetRespawnTimerText(respawnTimer);
            }
        }

        tempSpawnPoint = GameManager.Instance.GetRandomSpawnPointFromCurrentLevel();

        parentTransform.position = tempSpawnPoint.position;
        headParent.localRotation = tempSpawnPoint.localRotation;
        thisTransform.localPosition = Vector3.zero;
        meshCollider.transform.position = Vector3.zero;

        if (pController != null)
        {
            UIManager.Instance.gamePanel.ActiveRespawnTimerText(false);
        }

        ResetValuesForRespawn();
    }

    public void SetName(string newName)
    {
        name = newName;
        snakeName = newName;
        nameText.text = newName;
    }

    public void UpdateScoreText()
    {
        scoreText.text = GameManager.Instance.ScoreToString(score);
    }

    void SetRandomName()
    {
        SetName(GameManager.Instance.pNames[UnityEngine.Random.Range(0, GameManager.Instance.pNames.Count)]);
        GameManager.Instance.pNames.Remove(snakeName);
    }

    public void CheckJointPoints(Vector3 currentJointPoint, int currentJointBodyOrder)
    {
        jointPointPosList.Add(currentJointPoint);
        jointPointList.Clear();

        tempJointPoint = new JointPoint();
        tempJointPoint.orderNumberList.Add(0);
        tempJointPoint.orderNumberList.Add(currentJointBodyOrder);

        jointPointList.Add(tempJointPoint);

        if (jointPointPosList.Count >= 2)
        {
            for (int i = jointPointPosList.Count - 2; i >= 0; i--)
            {
                for (int j = 0; j < colliderArrayLength; j++)
                {
                    if (overlapColliderArray[j] == null)
                    {
                        break;
                    }
                    else
                    {
                        overlapColliderArray[j] = null;
                    }
                }

                colliderArrayLength = Physics.OverlapSphereNonAlloc(jointPointPosList[i], transform.localScale.x * 0.4f, overlapColliderArray, GameManager.Instance.snakeBodyLayer);

                if (overlapColliderArray[1] != null)
                {
                    tempJointPoint = new JointPoint();

                    for (int j = 0; j < colliderArrayLength; j++)
                    {
                        if (overlapColliderArray[j] == null)
                        {
                            break;
                        }
                        else
                        {
                            tempCollidedSnakeBody = overlapColliderArray[j].GetComponent<SnakeBody>();

                            if (tempCollidedSnakeBody.mySnake.id == id)
                            {
                                tempJointPoint.orderNumberList.Add(tempCollidedSnakeBody.myOrder);
                            }
                            else
                            {
                                overlapColliderArray[j] = null;
                            }
                        }
                    }

                    for (int j = 0; j < colliderArrayLength; j++)
                    {
                        if (overlapColliderArray[j] != null)
                        {
                            continue;
                        }

                        tempIndex = j;

                        for (int k = j + 1; k < colliderArrayLength; k++)
                        {
                            if (overlapColliderArray[k] == null)
                            {
                                continue;
                            }

                            overlapColliderArray[tempIndex] = overlapColliderArray[k];
                            overlapColliderArray[k] = null;
                            break;
                        }
                    }

                    if (overlapColliderArray[1] != null)
                    {
                        tempJointPoint.orderNumberList.Sort();
                        tempIndex = 1;
                        tempOrderNumber = tempJointPoint.orderNumberList[0];

                        for (int j = 1; j < tempJointPoint.orderNumberList.Count;)
                        {
                            if (tempOrderNumber + tempIndex >= tempJointPoint.orderNumberList[j])
                            {
                                tempJointPoint.orderNumberList.RemoveAt(j);
                                tempIndex++;
                            }
                            else
                            {
                                tempOrderNumber = tempJointPoint.orderNumberList[j];
                                tempIndex = 1;
                                j++;
                            }
                        }

                        if (tempJointPoint.orderNumberList.Count <= 1)
                        {
                            jointPointPosList.RemoveAt(i);
                        }
                        else
                        {
                            for (int j = 1; j < tempJointPoint.orderNumberList.Count; j++)
                            {
                                newJointPoint = new JointPoint();
                                newJointPoint.orderNumberList.Add(tempJointPoint.orderNumberList[j - 1]);
                                newJointPoint.orderNumberList.Add(tempJointPoint.orderNumberList[j]);

                                jointPointList.Add(newJointPoint);
                            }
                        }
                    }
                    else
                    {
                        jointPointPosList.RemoveAt(i);
                    }
                }
                else
                {
                    jointPointPosList.RemoveAt(i);
                }
            }
        }

        jointPointList.Sort(
            delegate (JointPoint a, JointPoint b)
            {
                if (a.orderNumberList[0] == b.orderNumberList[0])
                {
                    return 0;
                }
                else if (a.orderNumberList[0] < b.orderNumberList[0])
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            });

        SetMeshPoints();
    }

    void SetMeshPoints()
    {
        bodyPartOrderList.Clear();

        jointPointListIndex = 1;
        modTwoIndex = 1;

        if (jointPointList.Count > 1)
        {
            if (jointPointList[0].orderNumberList[1] <= jointPointList[1].orderNumberList[0])
            {
                for (int i = jointPointList[0].orderNumberList[0] + 1; i < jointPointList[0].orderNumberList[1]; i++)
                {
                    bodyPartOrderList.Add(i);
                }
            }
            else
            {
                for (int i = jointPointList[0].orderNumberList[0] + 1; i < jointPointList[1].orderNumberList[0] + 1; i++)
                {
                    bodyPartOrderList.Add(i);
                }

                if (jointPointList[1].orderNumberList[1] < jointPointList[0].orderNumberList[1])
                {
                    if (jointPointList.Count > 2)
                    {
                        for (int i = 1; i < jointPointList.Count - 1; i++)
                        {
                            if (jointPointList[i + 1].orderNumberList[0] > jointPointList[jointPointListIndex].orderNumberList[1] && jointPointList[i + 1].orderNumberList[0] < jointPointList[0].orderNumberList[1])
                            {
                                for (int j = jointPointList[jointPointListIndex].orderNumberList[1] + 1; j < jointPointList[i + 1].orderNumberList[0] + 1; j++)
                                {
                                    bodyPartOrderList.Add(j);
                                }
                                jointPointListIndex = i + 1;
                            }
                        }

                        if (jointPointList[jointPointListIndex].orderNumberList[1] < jointPointList[0].orderNumberList[1])
                        {
                            for (int i = jointPointList[jointPointListIndex].orderNumberList[1] + 1; i < jointPointList[0].orderNumberList[1] + 1; i++)
                            {
                                bodyPartOrderList.Add(i);
                            }
                        }
                        else
                        {
                            for (int i = jointPointList[jointPointListIndex].orderNumberList[1] - 2; i > jointPointList[0].orderNumberList[1]; i--)
                            {
                                bodyPartOrderList.Add(i);
                            }
                        }
                    }
                    else
                    {
                        for (int i = jointPointList[1].orderNumberList[1] + 1; i < jointPointList[0].orderNumberList[1] + 1; i++)
                        {
                            bodyPartOrderList.Add(i);
                        }
                    }
                }
                else
                {
                    if (jointPointList.Count > 2)
                    {
                        for (int i = 1; i < jointPointList.Count - 1; i++)
                        {
                            if (jointPointList[i + 1].orderNumberList[modTwoIndex % 2] < jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] && jointPointList[i + 1].orderNumberList[modTwoIndex % 2] > jointPointList[0].orderNumberList[1])
                            {
                                for (int j = jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] - 2; j > jointPointList[i + 1].orderNumberList[modTwoIndex % 2]; j--)
                                {
                                    bodyPartOrderList.Add(j);
                                }

                                jointPointListIndex = i + 1;
                                modTwoIndex++;
                            }
                        }

                        if (jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] < jointPointList[0].orderNumberList[1])
                        {
                            for (int i = jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] + 1; i < jointPointList[0].orderNumberList[1] + 1; i++)
                            {
                                bodyPartOrderList.Add(i);
                            }
                        }
                        else
                        {
                            for (int i = jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] - 2; i > jointPointList[0].orderNumberList[1]; i--)
                            {
                                bodyPartOrderList.Add(i);
                            }
                        }
                    }
                    else
                    {
                        for (int i = jointPointList[1].orderNumberList[1] - 2; i > jointPointList[0].orderNumberList[1]; i--)
                        {
                            bodyPartOrderList.Add(i);
                        }
                    }
                }
            }
        }
        else
        {
            for (int i = jointPointList[0].orderNumberList[0] + 1; i < jointPointList[0].orderNumberList[1] + 1; i++)
            {
                bodyPartOrderList.Add(i);
            }
        }

        DrawCollider();
    }

    public void DrawCollider()
    {
        if (bodyPartOrderList.Count <= 0)
        {
            return;
        }

        totalEatScore = 0;
        bodyGainPoint = 0;
        eatScoreList.Clear();

        vertices2D = new Vector2[bodyPartOrderList.Count + 1];
        vertices2D[0] = new Vector2(thisTransform.position.x, thisTransform.position.z);

        for (int i = 1; i < vertices2D.Length; i++)
        {
            vertices2D[i] = new Vector2(bodyParts[bodyPartOrderList[i - 1]].thisTransform.position.x, bodyParts[bodyPartOrderList[i - 1]].thisTransform.position.z);
        }

        indices = triangulator.Triangulate(vertices2D);

        vertices = new Vector3[vertices2D.Length];

        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = new Vector3(vertices2D[i].x, thisTransform.position.y - thisTransform.localScale.y / 4, vertices2D[i].y);
        }

        mesh.Clear();
        mesh.vertices = vertices;
        mesh.triangles = indices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i].y = thisTransform.position.y + thisTransform.localScale.y / 4;
        }

        mesh2.Clear();
        mesh2.vertices = vertices;
        mesh2.triangles = indices;
        mesh2.RecalculateNormals();
        mesh2.RecalculateBounds();

        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i].y = thisTransform.position.y - thisTransform.localScale.y / 2;
        }

        mesh3.Clear();
        mesh3.vertices = vertices;
        mesh3.triangles = indices;
        mesh3.RecalculateNormals();
        mesh3.RecalculateBounds();

        combineInstance[0].mesh = mesh;
        combineInstance[0].transform = meshColliderFilter.transform.localToWorldMatrix;
        combineInstance[1].mesh = mesh2;
        combineInstance[1].transform = meshColliderFilter.transform.localToWorldMatrix;
        combineInstance[2].mesh = mesh3;
        combineInstance[2].transform = meshColliderFilter.transform.localToWorldMatrix;
        combineMesh.Clear();
        combineMesh.CombineMeshes(combineInstance);

        meshCollider.sharedMesh = combineMesh;
        meshColliderFilter.mesh = combineMesh;

        if (SaveManager.Instance.state.isTutorialFinished)
        {
            for (int i = 0; i < tempLevel.targetArray.Length; i++)
            {
                if (!tempLevel.targetArray[i].isEaten && tempLevel.targetArray[i].meshRenderer.isVisible)
                {
                    tempLevel.targetArray[i].OnDrawMesh();
                }
            }
        }
        else
        {
            GameManager.Instance.tutorialLines.SaveTargetTransforms();
        }

        meshCollider.gameObject.SetActive(true);

        if (!isGhost)
        {
            meshCollider.enabled = true;
        }

        DisableMeshCollider();
    }

    void DisableMeshCollider()
    {
        if (meshTween != null)
        {
            meshTween.Kill(false);
        }

        meshColliderMaterial.SetFloat(alphaString, 1f);

        meshTween = DOTween.To(x => alpha = x, 1f, 0f, GameManager.Instance.gameConfig.meshFadeOutTime).SetDelay(0.5f).OnUpdate(() => { meshColliderMaterial.SetFloat(alphaString, alpha); }).OnComplete(() => { meshCollider.gameObject.SetActive(false); });
    }

    public void AddEatScore(float eatScore, bool snakeKill = false, bool isExtraScore = false)
    {
        if (snakeKill)
        {
        }
        else
        {
            eatenObjectCount++;
        }

        int gainedScore = Mathf.RoundToInt(eatScore * GameManager.Instance.GetCurrentLevel().scoreFactor);
        
        if(GameManager.Instance.currentLevelCount > GameManager.Instance.gameConfig.levels.Length)
        {
            gainedScore = Mathf.RoundToInt(eatScore * GameManager.Instance.gameConfig.levels[GameManager.Instance.gameConfig.levels.Length-1].scoreFactor);
        }

        if (isExtraScore)
        {
            gainedScore = enemyBrain.CalculateNewEatScore(gainedScore);
        }
        else if (enemyBrain != null && !enemyBrain.IsTargetOrSnakeVisible(null))
        {
            gainedScore = enemyBrain.CalculateNewEatScore(gainedScore);
        }

        totalEatScore += gainedScore;
        eatScoreList.Add(gainedScore);

        for (int i = 0; i < tempLevel.bodyGainRatioPoints.Length; i++)
        {
            if (i == tempLevel.bodyGainRatioPoints.Length - 1)
            {
                bodyGainPoint += eatScore * tempLevel.bodyGainRatioPoints[i].ratio * GameManager.Instance.gameConfig.bodyGainRatioFactor;
                break;
            }
            else
            {
                if (currentLevel < tempLevel.bodyGainRatioPoints[i].level)
                {
                    bodyGainPoint += eatScore * tempLevel.bodyGainRatioPoints[i].ratio * GameManager.Instance.gameConfig.bodyGainRatioFactor;
                    break;
                }
            }
        }

        if (isExtraScore)
        {
            RandomEat(gainedScore);
        }
        else
        {
            if(eatCoroutine == null)
            {
                eatCoroutine = StartCoroutine(EatCoroutine());
            }
        }
    }

    IEnumerator EatCoroutine()
    {
        yield return null;

        if (totalEatScore > 0)
        {
            Eat(totalEatScore, (int)bodyGainPoint);
            bodyGainPoint -= (int)bodyGainPoint;
        }
        meshCollider.enabled = false;
        eatCoroutine = null;
    }

    void RandomEat(int totalScore)
    {
        Eat(totalScore, (int)bodyGainPoint);
        bodyGainPoint -= (int)bodyGainPoint;
    }

    void Eat(int eatScore, int bodyPartCount)
    {
        tempPlayerScore = score;
        score += eatScore;

        LevelUp(bodyPartCount);

        UpdateScoreText();

        if (pController != null)
        {
            gainScoreCoroutine = StartCoroutine(GainScoreAnim());
        }

        if (headAnimator != null)
        {
            headAnimator.SetTrigger("Attack");
        }
    }

    IEnumerator GainScoreAnim()
    {
        int eatScoreCount = eatScoreList.Count;
        List<int> tempScoreList = new List<int>(eatScoreList);
        tempScoreList.Sort(delegate (int a, int b)
        {
            if (a == b)
            {
                return 0;
            }
            else if (a > b)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        });

        if (tempScoreList.Count > scoreListLimit)
        {
            tempScoreList.RemoveRange(scoreListLimit, tempScoreList.Count - scoreListLimit);
        }

        gainScoreSpawnTime = 0.2f - 0.125f * ((float)tempScoreList.Count / scoreListLimit);

        fontSizeRatio = (maxFontSize - minFontSize) / (maxGainScoreForScale - minGainScoreForScale);
        WaitForSeconds wfs = new WaitForSeconds(gainScoreSpawnTime);

        for (int i = 0; i < tempScoreList.Count; i++)
        {
            if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
            {
                if (i == 0)
                {
                    RectTransform tempGainScoreRectTransform = PoolManager.Instance.Spawn(GameManager.GainScoreTextPoolName, UIManager.Instance.gamePanel.gainScoreParent).GetComponent<RectTransform>();
                    tempGainScoreRectTransform.localScale = Vector3.one;
                    TextMeshProUGUI gainScoreText = tempGainScoreRectTransform.GetComponent<TextMeshProUGUI>();

                    gainFreeModePercentage = (eatScoreCount * 100f) / (GameManager.Instance.GetCurrentLevel().targetArray.Length);

                    totalFreeModePercentage = (eatenObjectCount * 100f) / (GameManager.Instance.GetCurrentLevel().targetArray.Length);

                    gainScoreText.text = string.Format("+%{0:0.0}", gainFreeModePercentage);
                    gainScoreText.fontSize = percentageFontSize;
                    tempGainScoreRectTransform.anchoredPosition = gainScoreFirstPos;
                    gainScoreText.color = whiteTransparentColor;

                    tempPlayerScore += tempScoreList[i];

                    DOTween.Sequence().Append(tempGainScoreRectTransform.DOAnchorPosY(560, 1f)).Join(gainScoreText.DOFade(1f, 0.5f)).Join(gainScoreText.DOFade(0, 1f).SetDelay(1f)).OnComplete(() =>
                    {
                        PoolManager.Instance.Despawn(GameManager.GainScoreTextPoolName, tempGainScoreRectTransform.gameObject);
                    });

                    UIManager.Instance.gamePanel.SetPercentageText(totalFreeModePercentage);
                }
            }
            else
            {
                RectTransform tempGainScoreRectTransform = PoolManager.Instance.Spawn(GameManager.GainScoreTextPoolName, UIManager.Instance.gamePanel.gainScoreParent).GetComponent<RectTransform>();
                tempGainScoreRectTransform.localScale = Vector3.one;
                TextMeshProUGUI gainScoreText = tempGainScoreRectTransform.GetComponent<TextMeshProUGUI>();

                gainScoreText.text = string.Format("+{0}", tempScoreList[i]);

                int tempScore = (int)(tempScoreList[i] / tempLevel.scoreFactor * GameManager.Instance.gameConfig.levels[0].scoreFactor);

                if (tempScore <= minGainScoreForScale)
                {
                    gainScoreText.fontSize = minFontSize;
                }
                else if (tempScore >= maxGainScoreForScale)
                {
                    gainScoreText.fontSize = maxFontSize;
                }
                else
                {
                    gainScoreText.fontSize = (int)(fontSizeRatio * (tempScore - minGainScoreForScale) + minFontSize);
                }

                tempGainScoreRectTransform.anchoredPosition = gainScoreFirstPos;
                gainScoreText.color = whiteTransparentColor;

                int gainScoreTextSize = (int)gainScoreText.fontSize;

                tempPlayerScore += tempScoreList[i];

                DOTween.Sequence().Append(tempGainScoreRectTransform.DOAnchorPosY(250 + ((350f / (maxFontSize - minFontSize)) * (gainScoreTextSize - minFontSize)), 1f)).Join(gainScoreText.DOFade(1f, 0.5f)).Join(gainScoreText.DOFade(0, 1f).SetDelay(1f)).OnComplete(() =>
                {
                    PoolManager.Instance.Despawn(GameManager.GainScoreTextPoolName, tempGainScoreRectTransform.gameObject);
                });
            }

            GameManager.Instance.Vibrate(HapticTypes.LightImpact);

            yield return wfs;
        }
    }

    public void LevelUp(int levelCount)
    {
        if (tempLevel.maxLevel > currentLevel)
        {
            if (tempLevel.maxLevel - currentLevel >= levelCount)
            {
                fakeBodyPartCount = 0;
                currentLevel += levelCount;
            }
            else
            {
                fakeBodyPartCount = levelCount - (tempLevel.maxLevel - currentLevel);
                currentLevel += (levelCount - fakeBodyPartCount);
            }
        }
        else
        {
            fakeBodyPartCount = levelCount;
        }

        Boost(eatScoreList.Count);

        SetScale();

        for (int i = 0; i < bodyParts.Count; i++)
        {
            bodyParts[i].SetScale();
        }

        CreateNewBodyParts(bodyParts.Count, levelCount - fakeBodyPartCount, fakeBodyPartCount);

        if (pController != null)
        {
            GameManager.Instance.cameraController.ChangeZoom(currentLevel);
        }

        SetGapOverTime();
    }

    void SetGapOverTime()
    {
        gapOverTime = tempLevel.snakeBodyGap;
        gapOverTime *= tempLevel.firstSpeed / movementSpeed;
        gapOverTime *= thisTransform.localScale.x;
    }

    public void OnGameStopped()
    {
        if (GameManager.Instance.gameState == GameManager.GameState.TIME_OUT || GameManager.Instance.gameState == GameManager.GameState.TUTORIAL)
        {
            movementSpeed = 0f;

            if (pController != null)
            {
                pController.OnGameStopped();
            }
            else
            {
                enemyBrain.OnGameStopped();
            }
        }
    }

    public void SaveFreeModePlayerValues()
    {
        SaveManager.Instance.SetBestFreeModePercentage(totalFreeModePercentage);
        SaveManager.Instance.SetLastFreeModePercentage(totalFreeModePercentage);
    }

    public void SaveClassicModePlayerValues(int level)
    {
        SaveManager.Instance.SetBestLevel(level);
        SaveManager.Instance.SetLastScore(score);
        SaveManager.Instance.SetBestScore(score);

        if(level <= GameManager.Instance.gameConfig.levels.Length)
        {
            SaveManager.Instance.SetBestEatenObjectCountInLevel(eatenObjectCount, level - 1);
        }
    }

    public void ActivateCrown(int placement)
    {
        if (!isDead)
        {
            if (placement == 1)
            {
                if (!goldCrown.activeSelf)
                {
                    goldCrown.SetActive(true);
                }

                if (silverCrown.activeSelf)
                {
                    silverCrown.SetActive(false);
                }

                if (bronzeCrown.activeSelf)
                {
                    bronzeCrown.SetActive(false);
                }
            }
            else if (placement == 2)
            {
                if (goldCrown.activeSelf)
                {
                    goldCrown.SetActive(false);
                }

                if (!silverCrown.activeSelf)
                {
                    silverCrown.SetActive(true);
                }

                if (bronzeCrown.activeSelf)
                {
                    bronzeCrown.SetActive(false);
                }
            }
            else if (placement == 3)
            {
                if (goldCrown.activeSelf)
                {
                    goldCrown.SetActive(false);
                }

                if (silverCrown.activeSelf)
                {
                    silverCrown.SetActive(false);
                }

                if (!bronzeCrown.activeSelf)
                {
                    bronzeCrown.SetActive(true);
                }
            }
            else
            {
                if (goldCrown.activeSelf)
                {
                    goldCrown.SetActive(false);
                }

                if (silverCrown.activeSelf)
                {
                    silverCrown.SetActive(false);
                }

                if (bronzeCrown.activeSelf)
                {
                    bronzeCrown.SetActive(false);
                }
            }

            DisableSkull();
        }
    }

    public void DisableCrown()
    {
        if (goldCrown.activeSelf)
        {
            goldCrown.SetActive(false);
        }

        if (silverCrown.activeSelf)
        {
            silverCrown.SetActive(false);
        }

        if (bronzeCrown.activeSelf)
        {
            bronzeCrown.SetActive(false);
        }
    }

    public void ActivateSkull()
    {
        if (!isDead)
        {
            if (!skullIcon.activeSelf)
            {
                skullIcon.SetActive(true);
            }

            DisableCrown();
        }
    }

    public void DisableSkull()
    {
        if (skullIcon.activeSelf)
        {
            skullIcon.SetActive(false);
        }
    }
}
