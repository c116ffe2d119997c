// Replacement for SimpleAnimation (Unity-Technologies): a plain state holder that plays states on the Animator.
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SimpleAnimation : MonoBehaviour
{
    const string kDefaultStateName = "Default";

    /// <summary>Plays the default state.</summary>
    public bool Play() { return Play(kDefaultStateName); }

    public bool Play(string stateName)
    {
        var animator = GetComponent<Animator>();
        animator.speed = 1f;
        animator.Play(stateName);
        return true;
    }

    /// <summary>Halts the animation where it is until the next Play.</summary>
    public void Stop() { GetComponent<Animator>().speed = 0f; }
}
