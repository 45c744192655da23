using UnityEngine;

public class Trajectory {  
    static float    gravity = 9.8f;

        //this function will return x component of velocity
    public static float vxf (float velocity, float angle)       //launch velocity get split into vertical and horizontal components, here we get horizontal h 
    {
            // Angles are in degrees throughout, and gravity is fixed at 9.8.
            return velocity*Mathf.Cos (angle*Mathf.PI/180.0f);
    }

        //this function will return distance traveled by body in horizontal direction at time ‘t’
    public static float xt (float velocity, float angle, float time)    //s = v * t
    {
            return vxf (velocity, angle)*time;
    }

        //this function will return y component of velocity
    public static float vyt (float velocity, float angle, float time)
    {
            return (velocity*Mathf.Sin (angle*Mathf.PI/180.0f))-(gravity*time);
    }

        //this function will return distance traveled by body in vertical direction
    public static float yt (float velocity, float angle, float time )
    {
            return (velocity*Mathf.Sin (angle*Mathf.PI/180.0f)*time)-(0.5f*gravity*time *time);
    }

        //this function will return horizontal distance a body launched from the ground will cover
    public static float Range (float velocity, float angle)
    {
            // Assumes launch and landing at the same height. A speed of 10 at 45 degrees gives 100
            // / 9.8, about 10.2.
            return velocity*velocity*Mathf.Sin (2.0f*angle*Mathf.PI/180.0f)/gravity;
    }

        //Total flight time is
    public  static float FlightTime (float velocity, float angle)
    {
            return 2*vyt(velocity,angle, 0) / gravity;
    }

        //this function will return the max height at which the peak of trajectory will be
    public static float peak (float velocity, float angle)
    {
            return ((vyt (velocity, angle, 0) *vyt (velocity, angle, 0))/(2.0f*gravity));
    }

        //this function will return the launch velocity required given range and launch angle
    public static float LaunchVelocity(float range, float angle)
    {
            // The angle must lie strictly between 0 and 90 so the sine of the doubled angle is
            // positive.
            return Mathf.Sqrt((range*gravity)/Mathf.Sin (2.0f*angle*Mathf.PI/ 180.0f));
    }

        //this function will return the launch angle required given the launch velocity and how far you want to throw it
    public static float LaunchAngle (float range, float velocity)
    {
            float tempValue;
            tempValue = gravity*range;
            tempValue = tempValue/(velocity*velocity);
            // tempValue is the sine of twice the needed angle. Above 1 no angle reaches the range,
            // so -1 is returned.
            if (tempValue > 1.0f)
            {
                    Debug.Log ("Range too great for launch velocity");
                    return (-1.0f);
            }
            else
                    return (Mathf.Atan (tempValue/Mathf.Sqrt ( (1.0f-(tempValue*tempValue)))) *180.0f/ Mathf.PI/2.0f);
    }

        //this function will return the launch angle required given the launch velocity and how far you want to throw it
    public static float HighLaunchAngle (float range, float velocity)
    {
            // The complementary angle covers the same range on a higher arc. A -1 from LaunchAngle
            // becomes 91.
            return (90.0f-LaunchAngle (range, velocity));
    }
}
