using UnityEngine;
using DG.Tweening;

/// <summary>
/// A map icon under a level's levelParent. It shows in the menu and through the countdown. When play
/// starts, GameManager calls Deactivate, and the icon stays for that many seconds more.
/// </summary>
public class TargetIcon : MonoBehaviour
{
    public void Deactivate(float seconds)
    {
        // A tween, because it runs even on an icon that is already inactive, where a coroutine could
        // not start.
        DOVirtual.DelayedCall(seconds, () => { gameObject.SetActive(false); });
    }
}
