/*
 * Tracks temporary damage to a unit's modules as static expiry times and offers on-screen buttons
 * that exercise the damage and fire paths. Damage stores Time.time plus a duration for one module
 * and notifies UnitHUD. Each Damaged property stays true until Time.time catches up with that
 * expiry time. Because the timers are static, every instance and caller shares one set of states,
 * and Reset clears them all at once. The OnGUI buttons write a module code and a value into a
 * uLink BitStream and pass it to the first UnitGameLogic_owner found in the scene.
 */
using uLink;
using UnityEngine;

public class UnitIntegrity : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// OnGUI writes these values as single bytes, so each member's numeric value is part of the
    /// stream layout.
    /// </summary>
    public enum ModuleType : byte
    {
        Default = 0,
        LeftTrack = 1,
        RightTrack = 2,
        Engine = 3,
        Turret = 4,
        Weapon = 5
    }

    public enum Dependency : byte
    {
        Chassis = 0,
        Turret = 1
    }

    /// <summary>
    /// Each timer holds the moment its module recovers; any value at or below the current time
    /// means undamaged.
    /// </summary>
    private static float _leftTrackDamageTime = 0;
    private static float _rightTrackDamageTime;

    public static bool LeftTrackDamaged
    {
        // The comparison is strict, so at exactly the expiry time the track already counts as
        // repaired.
        get { return _leftTrackDamageTime > Time.time; }
    }

    public static bool RightTrackDamaged
    {
        get { return _rightTrackDamageTime > Time.time; }
    }

    private static float _engineDamageTime;

    public static bool EngineDamaged
    {
        get { return _engineDamageTime > Time.time; }
    }

    private static float _turretDamageTime;

    public static bool TurretDamaged
    {
        get { return _turretDamageTime > Time.time; }
    }

    private static float _weaponDamageTime;

    public static bool WeaponDamaged
    {
        get { return _weaponDamageTime > Time.time; }
    }

    protected void OnGUI()
    {
        if(GUI.Button(new Rect(40, 40, 100, 30), "Damage Left Track"))
        {
            // The stream is typed only when the default RPC flags lack TypeUnsafe. The payload is
            // one module byte followed by one float.
            BitStream stream = new BitStream((Network.defaultRPCFlags & NetworkFlags.TypeUnsafe) == NetworkFlags.Normal);
            stream.WriteByte((byte)ModuleType.LeftTrack);
            stream.WriteSingle(10f);
            ((UnitGameLogic_owner)FindObjectOfType(typeof(UnitGameLogic_owner))).DamageModule(stream);
        }

        if(GUI.Button(new Rect(40, 80, 100, 30), "Damage Right Track"))
        {
            BitStream stream = new BitStream((Network.defaultRPCFlags & NetworkFlags.TypeUnsafe) == NetworkFlags.Normal);
            stream.WriteByte((byte)ModuleType.RightTrack);
            stream.WriteSingle(10f);
            ((UnitGameLogic_owner)FindObjectOfType(typeof(UnitGameLogic_owner))).DamageModule(stream);
        }

        if(GUI.Button(new Rect(40, 120, 100, 30), "Damage Engine"))
        {
            BitStream stream = new BitStream((Network.defaultRPCFlags & NetworkFlags.TypeUnsafe) == NetworkFlags.Normal);
            stream.WriteByte((byte)ModuleType.Engine);
            stream.WriteSingle(10f);
            ((UnitGameLogic_owner)FindObjectOfType(typeof(UnitGameLogic_owner))).DamageModule(stream);
        }

        if(GUI.Button(new Rect(40, 160, 100, 30), "Damage Turret"))
        {
            BitStream stream = new BitStream((Network.defaultRPCFlags & NetworkFlags.TypeUnsafe) == NetworkFlags.Normal);
            stream.WriteByte((byte)ModuleType.Turret);
            stream.WriteSingle(10f);
            ((UnitGameLogic_owner)FindObjectOfType(typeof(UnitGameLogic_owner))).DamageModule(stream);
        }

        if(GUI.Button(new Rect(40, 200, 100, 30), "Damage Weapon"))
        {
            BitStream stream = new BitStream((Network.defaultRPCFlags & NetworkFlags.TypeUnsafe) == NetworkFlags.Normal);
            stream.WriteByte((byte)ModuleType.Weapon);
            stream.WriteSingle(10f);
            ((UnitGameLogic_owner)FindObjectOfType(typeof(UnitGameLogic_owner))).DamageModule(stream);
        }

        if(GUI.Button(new Rect(40, 240, 100, 30), "Fire"))
        {
            BitStream stream = new BitStream((Network.defaultRPCFlags & NetworkFlags.TypeUnsafe) == NetworkFlags.Normal);
            stream.WriteByte((byte)10);
            ((UnitGameLogic_owner)FindObjectOfType(typeof(UnitGameLogic_owner))).Fire(stream);
        }
    }

    public static void Reset()
    {
        // Setting every timer to now makes all five properties false at once, and the HUD is not
        // notified.
        _leftTrackDamageTime = Time.time;
        _rightTrackDamageTime = Time.time;
        _engineDamageTime = Time.time;
        _turretDamageTime = Time.time;
        _weaponDamageTime = Time.time;
    }

    public static void Damage(ModuleType moduleType, float time)
    {
        // A later call overwrites the timer rather than extending it. Damage(Engine, 3) at time
        // 100 sets 103, and a following Damage(Engine, 1) at time 101 shortens it to 102. Default
        // matches no case and changes no timer.
        switch(moduleType)
        {
            case ModuleType.Engine:
                _engineDamageTime = Time.time + time;
                break;
            case ModuleType.LeftTrack:
                _leftTrackDamageTime = Time.time + time;
                break;
            case ModuleType.RightTrack:
                _rightTrackDamageTime = Time.time + time;
                break;
            case ModuleType.Turret:
                _turretDamageTime = Time.time + time;
                break;
            case ModuleType.Weapon:
                _weaponDamageTime = Time.time + time;
                break;
        }

        // The HUD is told about every module type, including Default, but only when a UnitHUD
        // instance exists.
        if(UnitHUD.Instance != null)
        {
            UnitHUD.Instance.ModuleDamage(moduleType, time);
        }
    }
}
