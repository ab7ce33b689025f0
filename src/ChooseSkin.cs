/*
 * Shows a pooled skin head with recoloured body pieces as a preview on the ChooseSkin layer, and
 * triggers the head's Animator to attack every three seconds. SetSnake swaps the head in and out
 * of SkinPoolManager and remembers the UUID it was spawned under, so the same key is used to
 * return it. OnEnable and OnDisable start and kill the looping trigger so it runs only while the
 * preview is active.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ChooseSkin : MonoBehaviour
{
    public List<MeshRenderer> bodyPartMeshRendererList;
    public List<MeshFilter> bodyPartMeshFilterList;
    public Transform modelParent;
    private Renderer[] headModelRendererArray;
    private Transform headModel;
    private Animator headAnimator;
    private string skinUUID;
    private Sequence headAnimationTween;

    private void OnEnable()
    {
        if (headAnimationTween != null && headAnimationTween.IsActive())
            headAnimationTween.Kill();

        if (headAnimator != null)
        {
            // The true argument makes the delay ignore Time.timeScale, so it keeps firing while
            // the game is paused; SetLoops(-1) repeats until the sequence is killed.
            headAnimationTween = DOTween.Sequence().Append(DOVirtual.DelayedCall(3, () =>
            {
                headAnimator.SetTrigger("Attack");
            }, true)).SetLoops(-1);
        }
    }

    private void OnDisable()
    {
        if (headAnimationTween != null && headAnimationTween.IsActive())
            headAnimationTween.Kill();
    }

    public void SetSnake(SkinController skinController)
    {
        if (headModel != null)
        {
            // Puts the old head and its renderers back on layer 0 before despawning, so a reused
            // instance does not keep the ChooseSkin layer.
            headModel.gameObject.layer = 0;
            headModelRendererArray = headModel.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < headModelRendererArray.Length; i++)
                headModelRendererArray[i].gameObject.layer = 0;
            SkinPoolManager.Instance.Despawn(skinUUID, headModel.gameObject);
        }
        skinUUID = skinController.UUID;
        headModel = SkinPoolManager.Instance.Spawn(skinController.UUID, modelParent).transform;
        
        
        // Resets the local transform so the spawned head sits exactly on modelParent whatever
        // values it had before.
        headModel.localPosition = Vector3.zero;
        headModel.localRotation = Quaternion.identity;
        headModel.localScale = Vector3.one;

        headAnimator = headModel.GetComponentInChildren<Animator>();
        if (headAnimationTween != null && headAnimationTween.IsActive())
            headAnimationTween.Kill();
        
        if (headAnimator != null && headAnimator.isActiveAndEnabled)
        {
            headAnimationTween = DOTween.Sequence().Append(DOVirtual.DelayedCall(3, () =>
            {
                headAnimator.SetTrigger("Attack");
            }, true)).SetLoops(-1);
        }

        int layer = LayerMask.NameToLayer("ChooseSkin");
        headModel.gameObject.layer = layer;
        
        headModelRendererArray = headModel.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < headModelRendererArray.Length; i++)
            headModelRendererArray[i].gameObject.layer = layer;

        //Singleton clone can change the color.
        if (skinController.isDefaultSkin)
        {
            headModel.GetChild(0).GetComponent<MeshRenderer>().material = skinController.properties.snakeMaterial;
        }

        // The two lists are paired by index, so the filter list must be at least as long as the
        // renderer list.
        for (int i = 0; i < bodyPartMeshRendererList.Count; i++)
        {
            bodyPartMeshRendererList[i].material = skinController.properties.snakeMaterial;
            bodyPartMeshFilterList[i].mesh = skinController.cubeMesh;
        }
    }
}
