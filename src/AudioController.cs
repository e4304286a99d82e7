/*
 * Holds two audio sources and the game's clips; each play call assigns the clip and restarts that
 * source, so a new sound on MainSource cuts off the one already playing.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    public AudioSource MainSource;
    public AudioSource MusicSource;

    [Header("Clips")]
    public AudioClip m_BackgroundMusic;
    public AudioClip m_VocalMusic;
    public AudioClip m_EnvelopeSound;
    public AudioClip m_CookieSound;
    public AudioClip m_EyeSound;
    public AudioClip m_FlameSound;

    public void PlayOneShotSound(AudioClip clip)
    {
        MainSource.clip = clip;
        MainSource.Play();
    }
    public void PlayMusic(AudioClip clip)
    {
        MusicSource.clip = clip;
        MusicSource.Play();
    }
}
