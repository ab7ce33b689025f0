using UnityEngine;
using DG.Tweening;

/// <summary>
/// A map object that a snake swallows by closing a loop of its body around it. It is tagged
/// "Target" and sits on GameManager.targetLayer, with its colliders on this same object. One
/// collider makes an edible target; several make an obstacle that the AI bounces off (Brain).
/// Its colliders are off until StartGame calls ActivateColliders for the level being played.
/// </summary>
public class Target : MonoBehaviour
{
    public float eatScore;
    public bool canTransparent;

    [HideInInspector]
    public bool isEaten;
    [HideInInspector]
    public Collider[] colliderArray;
    [HideInInspector]
    public Transform thisTransform;
    [HideInInspector]
    public MeshRenderer meshRenderer;

    private Material material;
    private Shader opaqueShader;
    private Color opaqueColor;
    private float cloakAlpha = 0.3f;
    private float particleLifeTime = 2f;

    private void Awake()
    {
        thisTransform = transform;
        colliderArray = gameObject.GetComponents<Collider>();
        meshRenderer = GetComponentInChildren<MeshRenderer>();
        SetColliders(false);
    }

    /// <summary>
    /// Eaten: hidden, with its colliders off. With showEffect, the eat effect bursts in the eater's
    /// colours. The AI's eats off screen pass false.
    /// </summary>
    public void Despawn(GameManager.SnakeProperties properties, bool showEffect)
    {
        isEaten = true;
        meshRenderer.enabled = false;
        SetColliders(false);

        if (showEffect)
        {
            GameObject particle = PoolManager.Instance.Spawn(GameManager.TargetParticlePoolName, thisTransform.position, Quaternion.identity);
            particle.transform.localScale = Vector3.one * GameManager.Instance.GetCurrentLevel().targetParticleFactor;

            Renderer[] particleRenderers = particle.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < particleRenderers.Length; i++)
            {
                particleRenderers[i].material = properties.targetEatMaterial;
            }

            DOVirtual.DelayedCall(particleLifeTime, () => { PoolManager.Instance.Despawn(GameManager.TargetParticlePoolName, particle); });
        }
    }

    /// <summary>
    /// Back as the scene holds it: not eaten, visible and opaque, with its colliders off.
    /// </summary>
    public void OnGameEnded()
    {
        isEaten = false;
        UnCloak();
        meshRenderer.enabled = true;
        SetColliders(false);
    }

    public void ActivateColliders()
    {
        SetColliders(true);
    }

    /// <summary>
    /// Hands this target the loop that a snake has just closed: called on each visible target not
    /// yet eaten, right after the loop's mesh is drawn. The loop's mesh collider then eats it on
    /// contact (MeshColliderDetector).
    /// </summary>
    public void OnDrawMesh()
    {
    }

    /// <summary>
    /// See-through while it stands between the camera and the player (PlayerController). The
    /// material is copied on the first call.
    /// </summary>
    public void Cloak()
    {
        if (material == null)
        {
            material = meshRenderer.material;
            opaqueShader = material.shader;
            opaqueColor = material.color;
        }

        material.shader = GameManager.Instance.transparentShader;
        material.color = new Color(opaqueColor.r, opaqueColor.g, opaqueColor.b, cloakAlpha);
    }

    public void UnCloak()
    {
        if (material == null)
        {
            return;
        }

        material.shader = opaqueShader;
        material.color = opaqueColor;
    }

    /// <summary>
    /// The tutorial's ghost snake "eats" its demo target: hidden with the effect in the ghost's
    /// colours (the default skin's first colour, Snake.OnEnable).
    /// </summary>
    public void EatWithGhost()
    {
        Despawn(GameManager.Instance.snakeProperties[0], true);
    }

    /// <summary>
    /// Brings the demo target back for the ghost's next loop.
    /// </summary>
    public void ResetForGhost()
    {
        OnGameEnded();
    }

    private void SetColliders(bool isEnabled)
    {
        for (int i = 0; i < colliderArray.Length; i++)
        {
            colliderArray[i].enabled = isEnabled;
        }
    }
}
