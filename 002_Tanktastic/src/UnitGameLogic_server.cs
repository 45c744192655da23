/*
 * Holds a nested ImpactInfo type pairing a shooter Player with a time and an amount, all set
 * through its constructor.
 */
using UnityEngine;

public class UnitGameLogic_server : UnitGameLogic
{
    public class ImpactInfo
    {
        public Player shooter;
        public float time;
        public float amount;
        
        public ImpactInfo(Player shooter, float time, float amount)
        {
            this.shooter = shooter;
            this.time = time;
            this.amount = amount;
        }          
    }
}
