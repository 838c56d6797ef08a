/*
 * Adds up propeller damage from collisions that other code passes in, caps it at 1, and reports
 * each hit to the impact particles, an optional sound effect and any OnDamaged subscriber, which
 * receives the running total rather than the increment. Motor sets rpm here and reads damage to
 * lower its pitch; Repair resets damage to 0.
 */
using System.Linq;
using UnityEngine;

namespace TeldaLin
{
    public class Propeller : MonoBehaviour
    {
        public delegate void OnDamage(float damage);

        public float damage;
        public float soundPitch = 1f;
        public float durability = 1f;

        public float rpm;

        public OnDamage OnDamaged;
        public ParticleImpactEffect impactEffect;
        public CollisionSoundEffect soundEffect;

        public void Repair()
        {
            damage = 0;
        }


        public void OnCollision(Collision collision)
        {
            float impulse = collision.impulse.magnitude;
            float relVel = collision.relativeVelocity.magnitude;

            if (relVel > 1 || impulse > 1 || rpm > 200)
            {
                // Damage grows with rpm, closing speed, impulse and 1/durability: at 20000 rpm
                // (factor 0.3), 5 m/s and impulse 2 with durability 1, it adds 0.3·5·2·0.0075 =
                // 0.0225. Durability is floored at 0.001, so the multiplier is at most 1000, and
                // zero speed or zero impulse adds nothing even when the rpm test passes.
                float rpmFactor = rpm * 0.00001f + 0.1f;
                float inverseDurability = 1f / Mathf.Max(0.001f, durability);
                float addDmg = rpmFactor * relVel * impulse * 0.0075f * inverseDurability;

                if (addDmg > 0)
                {
                    impactEffect.OnImpact(collision, addDmg);
                }

                damage += addDmg;

                if (damage > 1)
                {
                    damage = 1;
                }

                if (OnDamaged != null)
                {
                    OnDamaged(damage);
                }

                if (soundEffect != null)
                {
                    soundEffect.OnCollision(collision, addDmg);
                }
                
            }
        }
    }

}
