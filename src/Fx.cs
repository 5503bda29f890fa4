using UnityEngine;

/// <summary>
/// The runner's effects child: the magnet effect shows while the magnet bonus runs.
/// </summary>
public class Fx : MonoBehaviour {
    public ParticleSystem magnetFx;

    public void StartMagnetFx() {
        magnetFx.gameObject.SetActive(true);
        magnetFx.Play();
    }

    public void StopMagnetFx() {
        magnetFx.Stop();
        magnetFx.gameObject.SetActive(false);
    }
}
