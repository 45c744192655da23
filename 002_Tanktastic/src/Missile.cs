/*
 * Shared base for self-propelled ammo. Launch turns on per-frame work. Detonate turns it off,
 * spawns the impact effect, despawns the object and reports what was hit to the onHit callback.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Missile : Ammo {

    public virtual void Update() {
        if (!working)
            return;
    }

    public override void Launch (Vector3 effectPosition, Vector3 endPosition, Vector3 endNormal, Hit hit, Transform target, bool plunging, byte random, OnHit onHit) {
        base.Launch(effectPosition, endPosition, endNormal, hit, target, plunging, random, onHit);
        working = true;        
    }

    public virtual void Detonate() {
        working = false;
        base.Detonate();
        Utils.Despawn(transform);
        // With no callback, only the impact effect and the despawn happen.
        if (onHit != null) {
            if (type == Type.HE) {
                // HE ammo reports everything the blast reaches around endPosition.
                onHit(Explode(endPosition, transform.forward, explosionRadius));
            } else {
                Vector3 hp = transform.position;
                RaycastHit hit;
                Vector3 d = startPosition - transform.position;
                
                // The ray starts 0.5 units back toward the launch point, so a surface the missile
                // has just reached is still in front of it.
                if (Physics.Raycast(hp + d.normalized * 0.5f, transform.forward, out hit, 6))
                    onHit(new List<HitContainer>() { new HitContainer { raycastHit = hit, endDirection = transform.forward } });
            }
        }
    }
}
