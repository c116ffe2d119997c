/*
 * Exposes a component method that plays a sound effect id through the shared AudioManager.
 */
using GarraLix.Audio;
using UnityEngine;

public class AudioAnimReceiver : MonoBehaviour
{
    public void PlaySe(int seId)
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(seId);
    }
}
