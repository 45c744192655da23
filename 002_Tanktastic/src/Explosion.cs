using UnityEngine;
using uLink;

public class Explosion : UnityEngine.MonoBehaviour
{
    public float lifeTime;
    public AudioClip[] clips;
    ParticleSystem[] systems;
    bool disabled;

    protected void Awake()
    {
        // A missing setting reads as 1, so effects start enabled.
        disabled = (byte)PlayerPrefs.GetInt("settings.graphics.effects", 1) == 0;

        systems = GetComponentsInChildren<ParticleSystem>();
    }

    protected void OnSpawned()
    {
        if (audio != null && clips.Length > 0)
        {
            audio.PlayOneShot(clips[Random.Range(0, clips.Length)]);
        }

        
        Utils.Despawn(transform, lifeTime);
        
        // && binds tighter than ||, so the 10-unit test applies only in FPS view. When hideEffect
        // is true emission is turned off; IR Decoy explosions always keep it.
        bool hideEffect = gameObject.layer != LayerMask.NameToLayer("IR Decoy") && (disabled || UnitHUD.CameraMode == GameData.Vehicles.CameraViewType.FPS && Vector3.Distance(TOD_Camera.cameraPos3D, transform.position) < 10f);
        foreach (var system in systems)
        {
            system.enableEmission = !hideEffect;
        }
    }
}
