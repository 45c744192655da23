/*
 * Drives a tank owned by another client from network data. uLink_OnNetworkInstantiate reads the
 * owner's initial data into a new Player and registers it. Each uLink_OnSerializeNetworkView then
 * unpacks position, packed rotations, track speeds and state into target fields. Update eases the
 * transform, turret and gun toward those targets. The other public methods each read one event
 * from a BitStream in a fixed field order and pass it to the HUD, weapons, destruction or player
 * stats. State changes made here pass through ChangeState(byte), which ignores repeats and
 * switches chassis control, LODs and materials.
 */
using System.Collections;
using UnityEngine;

public class UnitGameLogic_proxy : UnitGameLogic
{
    /// <summary>
    /// Set once the unit has been Alive and never cleared here, so a unit whose first state is Dead
    /// dies without an explosion.
    /// </summary>
    bool spawned = false;
    /// <summary>
    /// Target pose written by each serialized update; Update approaches it gradually, or snaps to
    /// it while Invisible.
    /// </summary>
    private Vector3 requiredChassisPosition = Vector3.zero;
    private Quaternion requiredChassisRotation = Quaternion.Euler(0, 0, 0);
    public Quaternion requiredTurretRotation = Quaternion.Euler(0, 0, 0);
    public Quaternion requiredGunRotation = Quaternion.Euler(0, 0, 0);

    /// <summary>
    /// In the garage the component disables itself here, so Unity never calls its Start or Update
    /// and the unit is never reported as connected.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (OnlineClient.activeScene == OnlineClient.ActiveScene.Garage)
        {
            this.enabled = false;
            return;
        }
    }

    protected void Start()
    {
        // Registers the remote player with the client and parks the unit in Sleep until the first
        // serialized state arrives.
        if (OnlineClient.activeScene == OnlineClient.ActiveScene.Battle)
        {
            OnlineClient.Instance.PlayerConnected(player);
            ChangeState(UnitState.Sleep);
        }
        ShowNickname();
    }

    protected void Update()
    {
        if (state != UnitGameLogic.UnitState.Invisible)
        {
            // At 60 fps this is about 0.083, so each frame closes roughly 8% of the remaining gap;
            // above 0.2 seconds per frame it passes 1 and Lerp clamps to a snap.
            float lerpCoeff = Time.deltaTime * 5;
            // The thresholds end the easing once close enough (0.1 units, 1 degree, 0.5 degree for
            // the gun), so tiny corrections stop instead of creeping forever.
            if (Vector3.Distance(transform.position, requiredChassisPosition) > 0.1f)
            {
                transform.position = Vector3.Lerp(transform.position, requiredChassisPosition, lerpCoeff);
            }

            if (Quaternion.Angle(transform.rotation, requiredChassisRotation) > 1f)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, requiredChassisRotation, lerpCoeff);
            }

            if (Quaternion.Angle(turret.localRotation, requiredTurretRotation) > 1f)
            {
                turret.localRotation = Quaternion.Lerp(turret.localRotation, requiredTurretRotation, lerpCoeff);
            }

            if (Quaternion.Angle(gun.localRotation, requiredGunRotation) > 0.5f)
            {
                gun.localRotation = Quaternion.Lerp(gun.localRotation, requiredGunRotation, lerpCoeff);
            }
        }
        else if (state == UnitGameLogic.UnitState.Invisible)
        {
            transform.position = requiredChassisPosition;
            transform.rotation = requiredChassisRotation;
            turret.localRotation = Quaternion.identity;
            gun.localRotation = Quaternion.identity;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Matches the PlayerConnected call in Start, which only happens in the battle scene.
        if (OnlineClient.activeScene == OnlineClient.ActiveScene.Battle)
        {
            OnlineClient.Instance.PlayerDisconnected(player);
        }
    }

    protected void uLink_OnNetworkInstantiate(uLink.NetworkMessageInfo info)
    {
        // The reads below must follow the owner's write order: username, id, device byte, clan
        // code, team byte, rank byte, three frags, three deaths, camouflage byte.
        uLink.BitStream data = info.networkView.initialData;
        player = new Player();
        player.online.unitInfo = new Tanktastic.Unit(species);
        player.profile = new Tanktastic.Profile();
        player.profile.username = data.ReadString();
        player.profile.Id = MongoDB.Bson.ObjectId.Parse(data.ReadString());
        player.online.device = (Preferences.Devices)data.ReadByte();
        player.local = false;
        player.local = false;
        player.online.networkPlayer = networkView.owner;
        player.clanCode = data.ReadString();
        player.online.currentTeam = data.ReadByte();
        player.online.unit = transform;
        player.online.unitGameLogic = this;
        player.profile.rank = data.ReadByte();
        player.frags[0] = data.ReadInt32();
        player.frags[1] = data.ReadInt32();
        player.frags[2] = data.ReadInt32();
        player.deaths[0] = data.ReadInt32();
        player.deaths[1] = data.ReadInt32();
        player.deaths[2] = data.ReadInt32();
        // The camouflage byte is read now, as the argument is evaluated before the coroutine
        // starts.
        StartCoroutine(SetCamouflage(data.ReadByte()));
        // Country is not sent; it is looked up from the owner's external IP.
        player.profile.country = Utils.GetCountry(info.networkView.owner.externalIP).getCode();

        // The player is registered before unit mechanics are initialised from this component.
        Player.Add(player);
        UnitMechanicsLogic.InitializeUnitMechanics(this);
    }

    protected void uLink_OnSerializeNetworkView(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        // Each update carries a Vector3, two packed ints and a state byte, read in this order.
        this.requiredChassisPosition = stream.ReadVector3();
        int packRotation = stream.ReadInt32();
        int packGuns = stream.ReadInt32();
        byte unitState = stream.ReadByte();
        // State is applied first; a repeated state costs nothing because ChangeState returns
        // early.
        ChangeState(unitState);
        // Bits 16 to 31 of packGuns carry turret yaw as a 16-bit fraction of a full turn, so 32768
        // gives about 180 degrees.
        this.requiredTurretRotation = Quaternion.Euler(0f, (ushort)(packGuns >> 16) * 360 / 65535f, 0f);
        GroundChassisController groundChassisController = this.ChassisController as GroundChassisController;
        if (groundChassisController != null)
        {
            // Bits 12 to 15 (left) and 8 to 11 (right) are 4-bit track speeds centred on 7 and
            // scaled by 128: 7 gives 0, 15 gives 1024, 0 gives -896.
            groundChassisController.rpmL = (((packGuns >> 12) & 15) - 7) * 128;
            groundChassisController.rpmR = (((packGuns >> 8) & 15) - 7) * 128;
        }

        // The low byte of packGuns is gun pitch offset by 128 and scaled by 1.4, so byte 100 gives
        // -20, which becomes an Euler x of 20.
        float gunAngle = ((packGuns & 255) - 128) / 1.4f;
        // Flips the sign so that negative pitch becomes a positive Euler x, and positive pitch
        // wraps below 360: pitch 20 becomes 340.
        if (gunAngle < 0)
            gunAngle = -gunAngle;
        else
            gunAngle = 360 - gunAngle;
        this.requiredGunRotation = Quaternion.Euler(gunAngle, 0f, 0f);

        // packRotation packs chassis Euler angles as three fields: bits 21 to 31 for x, bits 10 to 20 for
        // y, bits 0 to 9 for z.
        Vector3 vector = new Vector3((packRotation & 4292870144L) >> 21, (packRotation & 2096128) >> 10, packRotation & 1023);
        // The 11-bit x and y fields span 0 to 2047, so /1024 * 360 * 0.5 maps them to 0 to 360;
        // the 10-bit z field maps to 0 to 360 with no halving. A y field of 1024 gives 180
        // degrees.
        vector = Vector3.Scale(vector / 1024f * 360, new Vector3(0.5f, 0.5f, 1f));
        this.requiredChassisRotation = Quaternion.Euler(vector);

        // The minimap is only moved for living units.
        if (Minimap.Instance != null && state == UnitState.Alive)
        {
            Minimap.Instance.SetUnitPosition(player.online, false);
        }
    }

    // This is response of player who has shot
    public void Fire(uLink.BitStream stream)
    {
        // Without a ChassisAnimator the event is dropped, along with its HUD text.
        ChassisAnimator chassisAnimator = GetComponent<ChassisAnimator>();

        if (chassisAnimator == null) return;

        chassisAnimator.FireUp(stream.ReadByte());

        Game.Instance.ShowHUDText(player.online.networkPlayer.id, "damage-fire");
    }

    public void DamageModule(uLink.BitStream stream)
    {
        UnitIntegrity.ModuleType type = (UnitIntegrity.ModuleType)stream.ReadByte();
        byte percent = stream.ReadByte();
        Game.Instance.ShowHUDDamageModul(type, player.online.networkPlayer.id);
    }

    public void Destruction(uLink.BitStream stream)
    {
        DestructionManager destr = FindObjectOfType(typeof(DestructionManager)) as DestructionManager;
        // With no DestructionManager present the method returns before reading the kind byte.
        if (destr == null) return;
        DestructionManager.DestructionKind kind = (DestructionManager.DestructionKind)stream.ReadByte();
        switch (kind)
        {
            case DestructionManager.DestructionKind.Tree:
                // A tree event carries an int and a Vector3, which are passed to FallTree; kinds
                // other than the two listed are read and ignored.
                destr.FallTree(stream.ReadInt32(), stream.ReadVector3());
                break;
            case DestructionManager.DestructionKind.Destruction:
                destr.DestructObject(stream.ReadInt32());
                break;
        }
    }

    public void Shoot(uLink.BitStream stream)
    {
        // Fields are read in the shooter's write order; weaponLevel is a trailing byte.
        byte weaponType = stream.ReadByte();
        Vector3 trajRay = stream.ReadVector3();
        Quaternion missileRotation = stream.ReadQuaternion();
        Vector3 targetPoint = stream.ReadVector3();
        Vector3 targetNormal = stream.ReadVector3();
        Ammo.Hit hit = (Ammo.Hit)stream.ReadByte();
        int hitId = stream.ReadInt32();
        bool friendlyFire = stream.ReadBoolean();

        WeaponController.AmmoName ammo = (WeaponController.AmmoName)stream.ReadByte();
        byte weaponLevel = 0;
        try
        {
            // If this trailing byte cannot be read, the exception is swallowed and the level stays
            // 0.
            weaponLevel = stream.ReadByte();
        }
        catch (System.Exception) { }


        Transform hitTransform = null;

        // -1 means no networked object was hit; an id with no matching view also leaves
        // hitTransform null.
        if (hitId != -1)
        {
            uLink.NetworkView nv = uLink.NetworkView.Find(new uLink.NetworkViewID(hitId));
            hitTransform = (nv != null ? nv.transform : null);
        }
        // 0 fires the primary weapon and 1 the secondary; other values, or a missing weapon, do
        // nothing.
        switch (weaponType)
        {
            case 0:
                if (PrimaryWeapon != null)
                {
                    PrimaryWeapon.Fire(trajRay, missileRotation, targetPoint, targetNormal, hit, hitTransform, friendlyFire, ammo, weaponLevel);
                }
                break;
            case 1:
                if (SecondaryWeapon != null)
                {
                    SecondaryWeapon.Fire(trajRay, missileRotation, targetPoint, targetNormal, hit, hitTransform, friendlyFire, ammo, weaponLevel);
                }
                break;
        }
    }

    public void ShootSmoke(uLink.BitStream stream)
    {
        Vector3 trajRay = stream.ReadVector3();
        Vector3 forward = stream.ReadVector3();
        float dist = stream.ReadSingle();

        // Smoke spawns dist units along the ray from trajRay in the forward direction.
        Utils.Spawn("Particles", "Smoke", new Ray(trajRay, forward).GetPoint(dist), Quaternion.identity);
    }

    public void Impact(uLink.BitStream stream)
    {
        float damage = stream.ReadSingle();
        int id = player.online.networkPlayer.id;
        //show damage values
        if (Mathf.FloorToInt(damage) == -100000)
        {
            Game.Instance.ShowRicochet(id);
            return;
        }

        if (Mathf.FloorToInt(damage) == -100001)
        {
            Game.Instance.ShowActiveProtection(id);
            return;
        }

        if (Mathf.FloorToInt(damage) == -100002)
        {
            Game.Instance.ShowSpacedArmor(id);
            return;
        }

        Game.Instance.ShowDamage(id, damage, false);
    }

    public void ChangeState(uLink.BitStream stream)
    {
        byte unitState = stream.ReadByte();

        ChangeState(unitState);
    }

    public void ChangeState(UnitState state)
    {
        ChangeState((byte)state);
    }

    public void ChangeState(byte unitState)
    {
        // Repeated states return before any side effect, so the Dead explosion and timer run once
        // per transition.
        if ((byte)state == unitState) return;
        state = (UnitState)unitState;

        switch (state)
        {
            case UnitGameLogic.UnitState.Alive:
                // Alive re-enables chassis control and LODs that Invisible or Break turned off.
                spawned = true;
                ChassisController.enabled = true;
                lods.enabled = true;
                SwitchMaterial();
                break;

            case UnitGameLogic.UnitState.Dead:
                // Dead leaves LODs as they were and, after three seconds, moves the unit to Sleep
                // through DeathTime.
                ChassisController.enabled = false;
                SwitchMaterial();
                if (spawned) Utils.Spawn("Particles", "Explosion01", transform.position, Quaternion.Euler(0, 0, 0));
                StartCoroutine(DeathTime());
                break;

            case UnitGameLogic.UnitState.Invisible:
            case UnitGameLogic.UnitState.Break:
                ChassisController.enabled = false;
                lods.enabled = false;
                SwitchMaterial();
                break;

            // Sleep only records the state; chassis, LODs and materials keep their last setting.
            case UnitGameLogic.UnitState.Sleep:
                break;
        }
    }

    public void FragsUpdate(uLink.BitStream stream)
    {
        // Three counters, in the same order as in the initial instantiate data.
        player.frags[0] = stream.ReadInt32();
        player.frags[1] = stream.ReadInt32();
        player.frags[2] = stream.ReadInt32();
    }

    public void DeathsUpdate(uLink.BitStream stream)
    {
        player.deaths[0] = stream.ReadInt32();
        player.deaths[1] = stream.ReadInt32();
        player.deaths[2] = stream.ReadInt32();
    }
    
    public void UpdateScore(uLink.BitStream stream)
    {
        uint score = stream.ReadUInt32();
        Game.Instance.ShowScore(player.online.networkPlayer.id, score);
    }

    public void SelectTeam(uLink.BitStream stream)
    {
        // The nickname is re-evaluated because team 0 hides it in team modes.
        player.online.currentTeam = stream.ReadByte();
        ShowNickname();

        // show other the message that this player picked his team
        Game.Instance.showMessagePlayerCheckedTeam(player);
    }

    public void UpdateRank(uLink.BitStream stream)
    {
        // Rank byte first, then gold as a uint.
        player.profile.rank = stream.ReadByte();
        player.profile.gold = stream.ReadUInt32();
    }

    #region CTF
    public void GetFlag(uLink.BitStream stream)
    {
    }

    public void DeliveredFlag(uLink.BitStream stream)
    {
    }

    public void ReturnFlag(uLink.BitStream stream)
    {
    }

    public void DroppedFlag(uLink.BitStream stream)
    {
    }
    #endregion

    public void SetRadarUpgrade(uLink.BitStream stream)
    {
        radarUpgrade = stream.ReadSingle();
    }

    IEnumerator DeathTime()
    {
        yield return new WaitForSeconds(3);
        ChangeState(UnitState.Sleep);
    }

    public override void ShowNickname()
    {
        // Nothing is shown until a server instance is known.
        if (OnlineClient.serverInstanceNull)
            return;

        // In modes other than DM, the nickname stays hidden while either the local player or this
        // unit's player is on team 0, or this unit has no player.
        if (OnlineClient.serverInstance.gameModeIsNotDM)
        {
            if (Player.GetLocal().online.currentTeam.Equals(0))
            {
                return;
            }

            if (this.player == null || this.player.online.currentTeam.Equals(0))
            {
                return;
            }
        }
        base.ShowNickname();
    }
}
