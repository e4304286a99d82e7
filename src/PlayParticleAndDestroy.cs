/*
 * On click, plays the sound and particles, hides the mesh and disables its collider, then removes
 * only this component after 4 seconds.
 */
using UnityEngine;

public class PlayParticleAndDestroy : MonoBehaviour
{
    public ParticleSystem pfx;
    public AudioSource sfx;
    private void OnMouseDown()
    {
        sfx.Play();
        pfx.Play();
        GetComponent<MeshRenderer>().enabled = false;
        GetComponent<BoxCollider>().enabled = false;
        Destroy(this, 4);
    }
}
