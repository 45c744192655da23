/*
 * Drives the locally controlled tank on the client: it reads its spawn data and upgrades from the
 * network, applies them to chassis and weapons, and streams its own pose to other peers. Input
 * from the game world, such as weapon fire, hits, rams, destruction events and bonus proximity, is
 * turned into RPCs sent to the server or other peers. RPC handlers coming back from the server
 * update health, state, score, experience, flags and round flow for this player. ChangeState is
 * the hub that enables or disables HUD, physics and weapons. The startup order matters: Start
 * schedules a delayed coroutine that sets the first state and only then subscribes to weapon
 * events.
 */
using UnityEngine;
using uLink;
using System.Collections;
using System.Collections.Generic;
using System;
using RAIN.Core;
using BitStream = uLink.BitStream;
using RPCMode = uLink.RPCMode;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

public class UnitGameLogic_owner : UnitGameLogic {
   
    public float lastActivity = 0f;
    
    public Transform smokePoint1
    {
        get
        {
            return unitData.smokePoint1;
        }
    }

    public Transform smokePoint2
    {
        get
        {
            return unitData.smokePoint2;
        }
    }

    public float ChassisRotationSpeed
    {
        get
        {
            return unitData.ChassisRotationSpeed;
        }
    }
    public float TurretRotationSpeed
    {
        get
        {
            return unitData.TurretRotationSpeed;
        }
    }
    public float TurretNickRange
    {
        get
        {
            return 400;
        }
    }
    public float TurretFiringRate
    {
        get
        {
            return unitData.TurretFiringRate;
        }
    }
   
    public float totalHealth { get; set; }
    public float health { get; set; }
    public float chassisRotationSpeed { get; set; }
    public float turretRotationSpeed { get; set; }
    public float range { get; set; }
    public float nickRange { get; set; }
    public float shellSpeed
    {
        get
        {
            return 400;
        }
    }
    public float firingRate { get; set; }

    private float _mass;
    /// <summary>
    /// Lazily caches the rigidbody mass. While the cached value is below 1 (as it is at first,
    /// being 0), every read copies rigidbody.mass; a mass of 0.5 would therefore be re-read on each
    /// call.
    /// </summary>
    public float mass
    {
        get
        {
            return _mass < 1 ? _mass = rigidbody.mass : _mass;
        }
    }
  
    private bool smokeSideFirstPos = true;

    private List<Tanktastic.Unit.Modification> upgrades = new List<Tanktastic.Unit.Modification>(1);
    /// <summary>
    /// Upgrade effect totals keyed by effect type; replaced with a computed summary during network
    /// instantiation and later read by the HUD weapon loader, ShootSmoke and the spec modifiers.
    /// </summary>
    private Dictionary<UpgradesInfo.EffectType, float> effects = new Dictionary<UpgradesInfo.EffectType, float>(1);

    #region Unity

    /// <summary>
    /// Subscribes to the scene's DestructionManager so local destruction events are relayed over
    /// the network; OnDestroy removes the same handler.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        DestructionManager destructionManager = FindObjectOfType(typeof(DestructionManager)) as DestructionManager;
        if (destructionManager != null)
        {
            destructionManager.onDestruction += OnDestruction;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        DestructionManager destructionManager = FindObjectOfType(typeof(DestructionManager)) as DestructionManager;
        if (destructionManager != null)
        {
            destructionManager.onDestruction -= OnDestruction;
        }
    }

    /// <summary>
    /// Broadcasts a local destruction to all peers including this one; the Destruction handler
    /// below reads the kind byte, index and, for trees, the direction in the same order.
    /// </summary>
    private void OnDestruction(DestructionManager.DestructionKind kind, int index, Vector3 direction)
    {
        SendRPC(RPCs.Destruction, RPCMode.All, (byte)kind, index, direction);
    }

    /// <summary>
    /// Copies base specs into the mutable runtime fields, then starts the bonus proximity check
    /// (first after 1 s, then every 0.5 s) and the delayed setup coroutine.
    /// </summary>
    protected void Start()
    {
        chassisRotationSpeed = this.ChassisRotationSpeed;
        turretRotationSpeed = this.TurretRotationSpeed;
        range = 400f;
        nickRange = this.TurretNickRange;
        firingRate = this.TurretFiringRate;
        rigidbody.centerOfMass = unitData.CenterOfMass;

        ShowNickname();

        InvokeRepeating("VerifyBonusCollisions", 1f, 0.5f);

        StartCoroutine(NextAfterStart());
    }
       

    /// <summary>
    /// Only collisions with objects tagged Unit whose root has a proxy logic are reported; the
    /// impact speed is scaled by 3.6 (a relative speed of 10 sends 36) and sent to the server with
    /// the rammed player's id.
    /// </summary>
    protected void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.tag.Equals("Unit"))
        {
            UnitGameLogic_proxy hitUnitGameLogic = collision.transform.root.GetComponent<UnitGameLogic_proxy>();
            if (hitUnitGameLogic == null)
                return;

            SendRPC(RPCs.Ram, RPCMode.Server, collision.relativeVelocity.magnitude * 3.6f, hitUnitGameLogic.player.online.networkPlayer.id);
        }
    }

    #endregion Unity

    /// <summary>
    /// Runs 2 s after Start. Initial state: Break if no round is running, Alive in deathmatch,
    /// otherwise Invisible until a team is chosen. Weapon events are hooked only here, so no shots
    /// or hits are reported during the first 2 s.
    /// </summary>
    private IEnumerator NextAfterStart()
    {
        yield return new WaitForSeconds(2f);

        Game.Instance.InitializeSizeElements();
 
        // ChangeState ignores repeats, and from Break it accepts only Alive.
        if ( OnlineClient.serverInstanceNotNull )
            ChangeState(!Game.Instance.roundRuns ? UnitState.Break :  OnlineClient.serverInstance.gameModeIsDM ? UnitState.Alive : UnitState.Invisible);

        Game.Instance.LocalUnitInstantiated();

        UnitHUD.Instance.LoadUnitWeapons(effects);
        PrimaryWeapon.FireEvent += new WeaponController.FireEventHandler(PrimaryWeapon_FireEvent);
        PrimaryWeapon.HitEvent += new WeaponController.HitEventHandler(WeaponOnHitEvent);
        if (SecondaryWeapon != null)
        {
            SecondaryWeapon.FireEvent += new WeaponController.FireEventHandler(SecondaryWeapon_FireEvent);
            SecondaryWeapon.HitEvent += new WeaponController.HitEventHandler(WeaponOnHitEvent);
        }
    }

    #region Events

    /// <summary>
    /// Turns a weapon hit into an Impact RPC for an alive unit, or an NPC hit RPC for an NPC; hits
    /// on units in any other state are dropped.
    /// </summary>
    private void WeaponOnHitEvent(Ammo.HitContainer hitContainer, WeaponController.AmmoName ammo)
    {
        UnitGameLogic_proxy unitGameLogic = hitContainer.raycastHit.transform.root.gameObject.GetComponent<UnitGameLogic_proxy>();
        if (unitGameLogic != null)
        {
            if(unitGameLogic.state != UnitState.Alive)
            {
                return;
            }

            int hittedPlayerId = unitGameLogic.player.online.networkPlayer.id;
            bool isTurret = hitContainer.raycastHit.transform.gameObject.name == "Turret";

            // The hit point is replaced by the centre of the struck triangle, averaging its three
            // vertices in the mesh's local space; this needs a MeshCollider on the hit collider.
            Mesh mesh = hitContainer.raycastHit.collider.GetComponent<MeshCollider>().sharedMesh;

            var verticesHitLocalPos = (mesh.vertices[mesh.triangles[(hitContainer.raycastHit.triangleIndex * 3)]] +
                           mesh.vertices[mesh.triangles[(hitContainer.raycastHit.triangleIndex * 3) + 1]] +
                           mesh.vertices[mesh.triangles[(hitContainer.raycastHit.triangleIndex * 3) + 2]]) / 3;

            var hitLocalPos =  hitContainer.raycastHit.transform.root.InverseTransformPoint(hitContainer.raycastHit.point);

            Debug.Log("point  " + hitContainer.raycastHit.point + " turret " + isTurret + " local " + hitLocalPos +
                " name " + hitContainer.raycastHit.transform.root.name +
                " tur local " + (isTurret ? (Quaternion.AngleAxis(-hitContainer.raycastHit.transform.localRotation.eulerAngles.y, turret.up) * hitLocalPos).ToString() : "not turret" ) +
                " tr pos " + verticesHitLocalPos + " tur loc pos " + turret.localPosition + " tur loc rot" + turret.localRotation.eulerAngles);

            // The angle byte is 180 minus the angle between shell direction and surface normal: a
            // shell travelling straight against the normal (180°) sends 0, a grazing shot at 90°
            // sends 90.
            SendRPC(RPCs.Impact, RPCMode.Server,
                        hittedPlayerId,
                        isTurret,
                        verticesHitLocalPos,
                        hitContainer.raycastHit.distance,
                        Convert.ToByte(180 - Mathf.Abs(Vector3.Angle(hitContainer.endDirection, hitContainer.raycastHit.normal))),
                        (byte)ammo,
                        hitLocalPos.z, hitLocalPos);

            return;
        }
        else
        {
            NPC npc = hitContainer.raycastHit.transform.root.gameObject.GetComponent<NPC>();

            if(npc != null)
                npc.uLinkNetworkView().RPC("NPC_HitByPlayer", RPCMode.Server, player.online.networkPlayer.id, ammo);
        }

    }

    void PrimaryWeapon_FireEvent(Vector3 pos, Quaternion rot, Vector3 endPosition, Vector3 endNormal, Ammo.Hit hit, Transform target, bool plunging, WeaponController.AmmoName ammo,  byte random)
    {
        WeaponFireEvent(0, pos, rot, endPosition, endNormal, hit, target, plunging, ammo,  random);
    }

    void SecondaryWeapon_FireEvent(Vector3 pos, Quaternion rot, Vector3 endPosition, Vector3 endNormal, Ammo.Hit hit, Transform target, bool plunging, WeaponController.AmmoName ammo,  byte random)
    {
        WeaponFireEvent(1, pos, rot, endPosition, endNormal, hit, target, plunging, ammo, random);
    }

    /// <summary>
    /// Forwards a fire event from either weapon to other peers. Only a guided HEAT missile hitting
    /// a unit carries the target's network view id, so the receiving Shoot handler can find the
    /// target; otherwise -1 means no target.
    /// </summary>
    private void WeaponFireEvent(byte weaponIndex, Vector3 pos, Quaternion rot, Vector3 endPosition, Vector3 endNormal, Ammo.Hit hit, Transform target, bool plunging, WeaponController.AmmoName ammo,  byte random)
    {
        int viewID = -1;
        if (hit == Ammo.Hit.Unit &&
            ammo == WeaponController.AmmoName.GuidedMissileHEAT01)
        {
            uLink.NetworkView netView = target.root.uLinkNetworkView();
            if (netView != null) viewID = netView.viewID.id;
        }

        SendRPC(RPCs.Shoot, RPCMode.Others, weaponIndex, pos, rot, endPosition, endNormal, (byte)hit, viewID, plunging, (byte)ammo);
    }

    #endregion Events

    #region RPCs

    /// <summary>
    /// Builds the local player from the instantiation data. The reads must stay in exactly the
    /// order the server wrote them, since each read advances the stream.
    /// </summary>
    public void uLink_OnNetworkInstantiate(NetworkMessageInfo info)
    {
        BitStream initialData = info.networkView.initialData;

        player = Player.GetLocal();
        // The player is taken out of the registry while its fields are refilled and added back
        // once username, team, stats and country are set.
        Player.Remove(player);
        player.profile.username = initialData.ReadString();
        // This string is read only to advance past it in the stream.
        initialData.ReadString();
        player.online.device = (Preferences.Devices)initialData.ReadByte();
        player.local = true;
        player.online.networkPlayer = networkView.owner;
        player.clanCode = initialData.ReadString();
        player.online.currentTeam = initialData.ReadByte();
        player.online.unit = transform;
        player.online.unitGameLogic = this;
        player.profile.rank = initialData.ReadByte();
        player.frags[0] = initialData.ReadInt32();
        player.frags[1] = initialData.ReadInt32();
        player.frags[2] = initialData.ReadInt32();
        player.deaths[0] = initialData.ReadInt32();
        player.deaths[1] = initialData.ReadInt32();
        player.deaths[2] = initialData.ReadInt32();
        StartCoroutine(SetCamouflage(initialData.ReadByte()));
        player.profile.experience = initialData.ReadUInt32();
        player.profile.silver = initialData.ReadUInt32();
        player.profile.gold = initialData.ReadUInt32();
        // Health comes in as an integer; totalHealth is set separately through SetTotalHealth.
        health = initialData.ReadInt32();
        player.profile.country = Utils.GetCountry(info.networkView.owner.externalIP).getCode();
        Player.Add(player);
        UnitMechanicsLogic.InitializeUnitMechanics(this);

        Game.Instance.timeLimit = initialData.ReadUInt16();

        ushort endTime = initialData.ReadUInt16();
        float timeTimer = initialData.ReadSingle();

        int teamScore = initialData.ReadInt32();

        BitStream upgrBinary = initialData.ReadBitStream();

        // Reads pairs of type and level bytes until the nested stream runs out; the read past the
        // end throws, and the catch is what ends the loop.
        try
        {
            while (true)
            {
                byte upType = upgrBinary.ReadByte();
                byte upLevel = upgrBinary.ReadByte();

                upgrades.Add(new Tanktastic.Unit.Modification
                {
                    type = (UpgradesInfo.UpgradeType)upType,
                    level = upLevel
                });
            }
        }
        catch (Exception)
        {
            Debug.Log("Finish upgrades reading");
        }
        effects = UpgradesInfo.GetEffectsSummary(species, upgrades);

        GroundChassisController chassis = GetComponent<GroundChassisController>();
        if (chassis != null)
        {
            chassis.maxSpeed = UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.MaxSpeed, chassis.maxSpeed, effects);
            float baseRearSpeed = chassis.maxRearSpeed;
            // The rear speed is modified like forward speed but clamped to at least its base
            // value, or to 20 when the base is 21 or more, with 1000 as the upper bound: base 15
            // keeps a floor of 15, base 30 gets a floor of 20.
            chassis.maxRearSpeed = Mathf.Clamp(UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.MaxSpeed, baseRearSpeed, effects), baseRearSpeed < 21 ? baseRearSpeed:20, 1000);
            chassis.gearbox = UpgradesInfo.ModificateSpecFloatArray(UpgradesInfo.DependentSpecs.Gearbox, chassis.gearbox, effects);
        }

        PrimaryWeapon.accuracy = UpgradesInfo.GetSpecFloat(UpgradesInfo.IndependentSpecs.Accuracy, effects);

        PrimaryWeapon.firingRate = UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.FiringRate, PrimaryWeapon.firingRate, effects);
        PrimaryWeapon.reloadingTime = UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.FiringRate, PrimaryWeapon.reloadingTime, effects);

        SmoothLookAtConstraint SLAT_turret = turret.GetComponent<SmoothLookAtConstraint>();
        if (SLAT_turret != null)
        {
            // The turret constraint speed is stored in radians, so it is converted to degrees for
            // the modifier and back afterwards.
            SLAT_turret.speed = UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.TurretRotationSpeed, SLAT_turret.speed * Mathf.Rad2Deg, effects) * Mathf.Deg2Rad;
        }


        radarUpgrade = UpgradesInfo.GetSpecFloat(UpgradesInfo.IndependentSpecs.RadarRadius, effects);

        // A negative timer means the round has not started yet and its absolute value is the wait;
        // e.g. -4 waits 4 s before the new round.
        if (timeTimer < 0)
        {
            Game.Instance.StartWaitNewRound(Math.Abs(timeTimer));
        }
        else
        {
            Game.Instance.StopWaitNewRound();
            Game.Instance.StartRoundTimer(timeTimer);
        }

        switch (OnlineClient.serverInstance.gameMode)
        {
            case GameData.GameMode.TDM:
                // The packed score holds team 1 in the high 16 bits and team 2 in the low 16 bits;
                // index 0 is left at 0. 0x00030005 becomes {0, 3, 5}.
                Game.Instance.teamsFrags = new ushort[] { 0, (ushort)(teamScore >> 16), (ushort)(teamScore & 65535) };
                break;

            case GameData.GameMode.CTF:
                Game.Instance.teamsFlags = new ushort[] { 0, (ushort)(teamScore >> 16), (ushort)(teamScore & 65535) };
                break;
        }

        if (OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.gameModeIsDM)
        {
            Move(transform.position, transform.rotation);
        }
    }

    /// <summary>
    /// Streams this unit's pose each network tick: position, packed hull rotation, packed
    /// turret/gun/track data and state byte. Receivers must unpack in the same order and layout.
    /// </summary>
    private void uLink_OnSerializeNetworkView(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        //position
        stream.Write(transform.position);

        //rotation: 11 bit X, 11 bit Y, 10 bit Z
        Vector3 rotation = transform.rotation.eulerAngles;
        // Angles in 0–360 are scaled to 0–1024, then x and y doubled to 0–2048 (11 bits) and z
        // left at 10 bits. A yaw of 90° gives 256, doubled to 512, stored in bits 10–20.
        rotation = Vector3.Scale(rotation * 1024 / 360, new Vector3(2, 2, 1));
        int packRotation = (Mathf.FloorToInt(rotation.x) & 2047) << 21 | (Mathf.FloorToInt(rotation.y) & 2047) << 10 | (Mathf.FloorToInt(rotation.z) & 1023);
        stream.Write(packRotation);

        //guns: 4 bit rpmL, 4 bit rpmR, 16 bit turret, 8 bit gun
        //turretAngle
        ushort packTurret = 0;
        byte packGun = 0;
        if (!Double.IsNaN(turret.localRotation.eulerAngles.y)
            && turret.localRotation.eulerAngles.y >= 0 && turret.localRotation.eulerAngles.y <= 65535)
        {
            // Turret yaw is mapped onto the full ushort range; 180° gives 32767.5, which Convert
            // rounds to 32768.
            packTurret = Convert.ToUInt16((turret.localRotation.eulerAngles.y) * 65535 / 360);
        }
        //gunAngle
        if (!Double.IsNaN(gun.localRotation.eulerAngles.x))
        {
            // Gun pitch is centred on 128 in steps of 1.4 per degree: 350° (10° past zero downward
            // in euler terms) packs as 142, 10° packs as 114 and 90° as 2. Angles between 90 and
            // 270 leave the byte at 0.
            if (gun.localRotation.eulerAngles.x >= 270 && gun.localRotation.eulerAngles.x < 360)
            {
                packGun = (byte)((360 - gun.localRotation.eulerAngles.x) * 1.4 + 128);
            }
            else if (gun.localRotation.eulerAngles.x >= 0 && gun.localRotation.eulerAngles.x <= 90)
            {
                packGun = (byte)(-gun.localRotation.eulerAngles.x * 1.4 + 128);
            }
        }
        float rpmL = 0f;
        float rpmR = 0f;
        {
            GroundChassisController chassisController = this.ChassisController as GroundChassisController;
            if (chassisController != null)
            {
                // Track rpm is clamped to ±896 and mapped to 0–14 so it fits 4 bits: -896 gives 0,
                // 0 gives 7, 256 gives 9.
                rpmL = Convert.ToByte(Mathf.Clamp(chassisController.rpmL, -896f, 896f) / 128f + 7f);
                rpmR = Convert.ToByte(Mathf.Clamp(chassisController.rpmR, -896f, 896f) / 128f + 7f);
            }
        }

        {
            byte rpmL_packed = (byte)rpmL;
            byte rpmR_packed = (byte)rpmR;
            // Layout from high to low: 16 bits turret, 4 bits left rpm, 4 bits right rpm, 8 bits
            // gun.
            int pack = packTurret << 16 | (rpmL_packed & 0x0F) << 12 | (rpmR_packed & 0x0F) << 8 | packGun;
            stream.Write(pack);
        }

        //state
        stream.WriteByte((byte)state);

        //setting minimap unit position
        if (Minimap.Instance != null && (Game.Instance.fullMapPanel.activeSelf))
        {
            // While the full map panel is open, the local unit's marker is moved each
            // serialization.
            Minimap.Instance.SetUnitPosition(player.online, true);
        }
    }
    #endregion RPCs

    #region RPC Handlers

    /// <summary>
    /// Reads player records until the stream ends. An id not found in the registry gets a fresh
    /// Player, so the record's fields are still consumed and later records stay aligned.
    /// </summary>
    public void SetAllInfo(BitStream stream)
    {
        while (!stream.isEOF)
        {
            int playerID = stream.ReadInt32();

            Player listedPlayer = Player.Get(playerID) ?? new Player();

            listedPlayer.online.currentTeam = stream.ReadByte();
            listedPlayer.frags[0] = stream.ReadInt32();
            listedPlayer.frags[1] = stream.ReadInt32();
            listedPlayer.frags[2] = stream.ReadInt32();
            listedPlayer.deaths[0] = stream.ReadInt32();
            listedPlayer.deaths[1] = stream.ReadInt32();
            listedPlayer.deaths[2] = stream.ReadInt32();
        }
    }

    /// <summary>
    /// Returns before reading the module byte when the unit has no ChassisAnimator.
    /// </summary>
    public void Fire(BitStream stream)
    {
        ChassisAnimator chassisAnimator = GetComponent<ChassisAnimator>();
        if (chassisAnimator == null) return;

        byte moduleType = stream.ReadByte();
        chassisAnimator.FireUp(moduleType);
        Game.Instance.ShowHUDText(player.online.networkPlayer.id, "damage-fire");
        Game.Instance.DamageFire(moduleType);
    }

    public void DamageModule(BitStream stream)
    {
        UnitIntegrity.ModuleType type = (UnitIntegrity.ModuleType)stream.ReadByte();
        float hitDamage = stream.ReadSingle();

        UnitIntegrity.Damage(type, hitDamage);

        Game.Instance.ShowHUDDamageModul(type, player.online.networkPlayer.id);
    }
    
    /// <summary>
    /// Applies a destruction relayed by OnDestruction; tree events carry an index and a fall
    /// direction, plain destruction only an index. Other kinds are not handled.
    /// </summary>
    public void Destruction(BitStream stream)
    {
        DestructionManager destructionManager = FindObjectOfType(typeof(DestructionManager)) as DestructionManager;
        if (destructionManager == null)
        {
            return;
        }

        DestructionManager.DestructionKind kind = (DestructionManager.DestructionKind)stream.ReadByte();
        switch (kind)
        {
            case DestructionManager.DestructionKind.Tree:
                destructionManager.FallTree(stream.ReadInt32(), stream.ReadVector3());
                break;
            case DestructionManager.DestructionKind.Destruction:
                destructionManager.DestructObject(stream.ReadInt32());
                break;
        }
    }

    /// <summary>
    /// Replays a shot sent by WeaponFireEvent in the same field order. Weapon index 0 is primary, 1
    /// secondary; other indices do nothing.
    /// </summary>
    public void Shoot(uLink.BitStream stream)
    {
        byte weaponIndex = stream.ReadByte();
        Vector3 pos = stream.ReadVector3();
        Quaternion rot = stream.ReadQuaternion();
        Vector3 endPosition = stream.ReadVector3();
        Vector3 endNormal = stream.ReadVector3();

        Ammo.Hit hit = (Ammo.Hit)stream.ReadByte();
        int viewID = stream.ReadInt32();

        bool plunging = stream.ReadBoolean();
        WeaponController.AmmoName ammo = (WeaponController.AmmoName)stream.ReadByte();

        byte random = 0;
        // The trailing byte may or may not be present in the stream; a failed read is swallowed.
        try
        {
            stream.ReadByte();
        }
        catch (Exception)
        {

        }

        Transform targetTransform = null;
        // A view id of -1 means the shot carries no target.
        if (viewID != -1)
        {
            uLink.NetworkView target = uLink.NetworkView.Find(new uLink.NetworkViewID(viewID));
            targetTransform = (target != null) ? target.transform : null;
        }

        switch (weaponIndex)
        {
            case 0:
                if (PrimaryWeapon != null) PrimaryWeapon.Fire(pos, rot, endPosition, endNormal, hit, targetTransform, plunging, ammo, random); break;
            case 1:
                if (SecondaryWeapon != null) SecondaryWeapon.Fire(pos, rot, endPosition, endNormal, hit, targetTransform, plunging, ammo, random); break;
        }

    }

    public void ShootSmoke(BitStream stream)
    {
        Vector3 point = stream.ReadVector3();
        Vector3 dir = stream.ReadVector3();
        float length = stream.ReadSingle();

        Utils.Spawn("Particles", "Smoke", new Ray(point, dir).GetPoint(length), Quaternion.identity);
    }

    /// <summary>
    /// Health is applied first, then the damage value picks the feedback: -100000, -100001 and
    /// -100002 show ricochet, active protection and spaced armour, anything else is shown as
    /// damage. Only positive damage adds broken glass and, if the shooter is known, blood in the
    /// direction of the shooter's turret.
    /// </summary>
    public void Impact(BitStream stream)
    {
        float damage = stream.ReadSingle();
        float health = stream.ReadSingle();
        int playerId = stream.ReadInt32();

        SetHealth(health);

        int damagedPlayerId = player.online.networkPlayer.id;

        if (Mathf.FloorToInt(damage) == -100000)
        {
            Game.Instance.ShowRicochet(damagedPlayerId);
        }
        else if (Mathf.FloorToInt(damage) == -100001)
        {
            Game.Instance.ShowActiveProtection(damagedPlayerId);
        }
        else if (Mathf.FloorToInt(damage) == -100002)
        {
            Game.Instance.ShowSpacedArmor(damagedPlayerId);
        }
        else
        {
            Game.Instance.ShowDamage(damagedPlayerId, damage, false);
        }

        if (damage > 0)
        {
            UnitHUD.Instance.showBrokenGlass();
            Player hittingPlayer = Player.Get(playerId);
            if (hittingPlayer != null)
            {
                UnitHUD.Instance.showBlood(Player.Get(playerId).online.unitGameLogic.asProxy.turret.forward);
            }
        }
    }

    public void ChangeState(BitStream stream)
    {
        byte unitState = stream.ReadByte();
        ChangeState(unitState);
    }

    public void ChangeState(UnitState state)
    {
        ChangeState((byte)state);
    }

    /// <summary>
    /// Ignores a request for the current state and, while in Break, ignores anything but Alive, so
    /// Dead or Invisible cannot override a round break.
    /// </summary>
    public void ChangeState(byte unitState)
    {
        if ((byte)state == unitState)
        {
            return;
        }

        if (state == UnitState.Break && unitState != (byte)UnitState.Alive)
        {
            return;
        }

        state = (UnitState)unitState;

        switch (state)
        {
            // Alive restores control: resets modules, re-enables chassis, weapons and LODs, turns
            // physics back on and centres turret and gun.
            case UnitState.Alive:
                UnitHUD.Instance.enabled = true;
                UnitHUD.Instance.ReloadATMWeapon();
                UnitHUD.Instance.ResetCamera();
                
                UnitIntegrity.Reset();

                ChassisController.enabled = true;
                PrimaryWeapon.enabled = true;
                if (SecondaryWeapon != null)
                {
                    SecondaryWeapon.enabled = true;
                }
                lods.enabled = true;

                rigidbody.isKinematic = false;
                rigidbody.detectCollisions = true;

                turret.localRotation = Quaternion.Euler(0f, 0f, 0f);
                gun.localRotation = Quaternion.Euler(0f, 0f, 0f);

                UnitHUD.Instance._weaponController_FireEvent();
                
                SwitchMaterial();
                break;
            case UnitState.Dead:
                UnitHUD.Instance.enabled = false;

                ChassisController.enabled = false;
                PrimaryWeapon.enabled = false;
                if (SecondaryWeapon != null)
                {
                    SecondaryWeapon.enabled = false;
                }

                rigidbody.isKinematic = true;

                Utils.Spawn("Particles", "Explosion01", transform.position, Quaternion.Euler(0f, 0f, 0f));
                Game.Instance.SetDisabledSpawn();
                // After 3 s DeathTime moves the unit to Invisible if the round is still running.
                StartCoroutine(DeathTime());

                SwitchMaterial();
                break;
            case UnitState.Invisible:
            case UnitState.Break:
                // Break does the same as Invisible plus disabling spawning; the extra HUD, chassis
                // and kinematic lines repeat what follows.
                if (state == UnitState.Break)
                {
                    Game.Instance.SetDisabledSpawn();
                    UnitHUD.Instance.enabled = false;
                    ChassisController.enabled = false;
                    rigidbody.isKinematic = true;
                }

                UnitHUD.Instance.enabled = false;
                UnitHUD.Instance.StopReloadCoroutine();

                rigidbody.isKinematic = true;
                rigidbody.detectCollisions = false;

                ChassisController.enabled = false;
                PrimaryWeapon.enabled = false;
                if (SecondaryWeapon != null)
                {
                    SecondaryWeapon.enabled = false;
                }
                lods.enabled = false;
                // Hidden units are lifted 15 units so they stay out of the way while collisions
                // are off.
                transform.Translate(0, 15, 0);

                SwitchMaterial();
                break;
        }
    }


    public void FragsUpdate(BitStream stream)
    {
        player.frags[0] = stream.ReadInt32();
        player.frags[1] = stream.ReadInt32();
        player.frags[2] = stream.ReadInt32();
    }

    public void DeathsUpdate(BitStream stream)
    {
        player.deaths[0] = stream.ReadInt32();
        player.deaths[1] = stream.ReadInt32();
        player.deaths[2] = stream.ReadInt32();
    }
    
    /// <summary>
    /// Must be run as a coroutine for the delay to work. Entering respawn sets huge drag to pin the
    /// unit; leaving waits 0.1 s, then restores drag 0 and angular drag 0.05.
    /// </summary>
    public IEnumerator InRespawn(BitStream stream)
    {
        bool inRespawn = stream.ReadBoolean();
        if (inRespawn)
        {
            gameObject.rigidbody.drag = 1048576f;
            gameObject.rigidbody.angularDrag = 1048576f;
        }
        else
        {
            yield return new WaitForSeconds(0.1f);
            gameObject.rigidbody.drag = 0;
            gameObject.rigidbody.angularDrag = 0.05f;
        }
    }

    public void Move(BitStream stream)
    {
        Vector3 position = stream.ReadVector3();
        Quaternion rotation = stream.ReadQuaternion();

        Move(position, rotation);
    }

    /// <summary>
    /// Snaps the target position onto whatever lies below it and raises it by 2.2 units; if nothing
    /// is hit downward the given position is used unchanged. Turret and gun are re-centred.
    /// </summary>
    private void Move(Vector3 position, Quaternion rotation)
    {
        RaycastHit hit;
        if (Physics.Raycast(position, Vector3.down, out hit))
        {
            position = hit.point;
            position.y += 2.2f;
        }

        transform.position = position;
        transform.rotation = rotation;
        turret.transform.localRotation = Quaternion.identity;
        gun.transform.localRotation = Quaternion.identity;
    }

    public void SetHealth(BitStream stream)
    {
        float health = stream.ReadSingle();
        SetHealth(health);
    }

    /// <summary>
    /// The HUD bar gets the health fraction, so totalHealth must be set first: 600 of 800 gives
    /// 0.75.
    /// </summary>
    public void SetHealth(float health)
    {
        this.health = health;
        StartCoroutine(UnitHUD.Instance.SetHealthBar(health / totalHealth));
    }

    public void SetTotalHealth(BitStream stream)
    {
        totalHealth = stream.ReadSingle();
    }

    /// <summary>
    /// Besides storing the team, every nickname is refreshed, since name colours depend on the
    /// local team; in CTF flag ownership is reset to the new team.
    /// </summary>
    public void SelectTeam(BitStream stream)
    {
        player.online.currentTeam = stream.ReadByte();
        ShowNickname();

        if (OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.gameModeIsCTF)
        {
            Flag.ResetTeamAffiliation(player.online.currentTeam);
        }

        foreach (Player otherPlayer in Player.GetAllExceptLocal())
        {
            otherPlayer.online.unitGameLogic.asProxy.ShowNickname();
        }
        Game.Instance.showTeamScore();
        Minimap.Instance.myTeam = player.online.currentTeam;
        Game.Instance.SetColorTeamImage(player.online.currentTeam);
    }

    /// <summary>
    /// The stream holds the team frag array, optionally followed by killer and victim ids; without
    /// ids only the scores change.
    /// </summary>
    public void UpdateFrags(BitStream stream)
    {
        Game.Instance.teamsFrags = stream.Read<ushort[]>();

        if (stream.isEOF)
        {
            return;
        }

        Player hittingPlayer = Player.Get(stream.ReadInt32());
        Player hittedPlayer = Player.Get(stream.ReadInt32());

        if (hittingPlayer.local)
        {
            Analytics.Kill(InventoryManager.currentUnit.species.ToString(), hittedPlayer.online.unitInfo.species.ToString(), hittingPlayer.online.unit.position);
        }

        Game.Instance.showMessageOnFrag(hittingPlayer, hittedPlayer);
    }

    public void UpdateFlags(BitStream stream)
    {
        Game.Instance.teamsFlags = stream.Read<ushort[]>();
    }

    /// <summary>
    /// With an active premium the gained experience is raised by half and the total adjusted to
    /// match: exp 100 with total 1000 becomes 150 and 1050.
    /// </summary>
    public void UpdateExp(BitStream stream)
    {
        uint exp = stream.ReadUInt32();
        uint totalExp = stream.ReadUInt32();

        if (Player.GetLocal() != null && 
            Player.GetLocal().profile != null && 
            Player.GetLocal().profile.premium > OnlineClient.ServerTime)
        {
            totalExp -= exp;
            exp = (uint)Mathf.RoundToInt(exp * 1.5f);
            totalExp += exp;
        }

        Game.Instance.ShowScore(player.online.networkPlayer.id, exp);

        player.profile.experience = totalExp;
        Game.Instance.GameScore.text = totalExp.ToString();

        if (Player.GetLocal().profile.rank >= Player.ranks.Length - 1)
        {
            Game.Instance.slrUserScore.sliderValue = 1f;
        }
        else
        {
            // Progress within the current rank: with thresholds 1000 and 2000 and 1500 experience
            // the slider shows 0.5. At the last rank it is fixed at 1.
            Game.Instance.slrUserScore.sliderValue = (float)(Player.GetLocal().profile.experience - Player.ranks[Player.GetLocal().profile.rank]) / (Player.ranks[Player.GetLocal().profile.rank + 1] - Player.ranks[Player.GetLocal().profile.rank]);
        }
    }

    public void UnlockAchievement(BitStream stream)
    {
        string achievementTag = stream.ReadString();
        bool firstTimeUnlocked = stream.ReadBoolean();
        ushort experience = stream.ReadUInt16();
    }

    public void BonusCreated(BitStream stream)
    {
        ulong id = stream.ReadUInt64();
        Vector3 position = stream.ReadVector3();
        Bonus.Type type = stream.Read<Bonus.Type>();

        Game.Instance.CreateBonus(id, position, type);
    }

    public void BonusDestroyed(BitStream stream)
    {
        ulong id = stream.ReadUInt64();

        Game.Instance.DestroyBonus(id);
    }

    public void Ping(BitStream stream)
    {
        Game.Instance.lastServerPing = Time.time;
    }

    public void RoundStart(BitStream stream)
    {
        Game.Instance.StopWaitNewRound();
        Game.Instance.StartRoundTimer(Game.Instance.timeLimit);

        DestructionManager destructionManager = FindObjectOfType(typeof(DestructionManager)) as DestructionManager;
        if (destructionManager != null)
        {
            destructionManager.Reset();
        }
    }

    /// <summary>
    /// Without a server instance the unit is just put into Break. Otherwise the stream holds the
    /// currency award, then in team modes the winning team and its score, then player records until
    /// the end.
    /// </summary>
    public void RoundEnd(BitStream stream)
    {
        if (OnlineClient.serverInstanceNull)
        {
            Debug.Log("Very bad");
            ChangeState(UnitState.Break);
            return;
        }

        uint currencyAward = stream.ReadUInt32();

        // Both team scores default to 1; only the winning team's entry is replaced by the sent
        // score.
        float team1Score = 1f;
        float team2Score = 1f;

        if (OnlineClient.serverInstance.gameModeIsNotDM)
        {
            byte winTeam = stream.ReadByte();
            float score = stream.ReadSingle();

            if (winTeam == 1)
            {
                team1Score = score;
            }

            if(winTeam == 2)
            {
                team2Score = score;
            }
        }

        List<RoundResults.TopPlayer> topPlayersInfo = new List<RoundResults.TopPlayer>();

        while (!stream.isEOF)
        {
            string username = stream.ReadString();

            uint rank = stream.ReadByte();
            byte playerTeam = 0;
            // Team bytes are present only in team modes, so the read must follow the same mode
            // check as the sender.
            if (OnlineClient.serverInstance.gameModeIsNotDM)
            {
                playerTeam = stream.ReadByte();
            }
            
          
            int award = stream.ReadInt32();

            topPlayersInfo.Add(new RoundResults.TopPlayer
            {
                username = username,
                award = award,
                rank = rank,
                team = playerTeam
            });
        }
       
        Game.Instance.StartWaitNewRound(5f);

        if (Player.GetLocal() != null &&
            Player.GetLocal().profile != null &&
            Player.GetLocal().profile.premium > OnlineClient.ServerTime)
        {
            // Premium raises the currency award by half before it is added to silver and shown.
            currencyAward = (uint)Mathf.RoundToInt(currencyAward * 1.5f);
        }

        Player.GetLocal().profile.silver += currencyAward;

        Game.Instance.ShowRoundResults(currencyAward, team1Score, team2Score, topPlayersInfo);

        // The unit stays in Break until the next Alive state.
        ChangeState(UnitState.Break);
    }
    
    public void FlagDefault(BitStream stream)
    {
        byte team = stream.ReadByte();
        Flag.GetFriendlyFlag(team).ChangeStateDefault();
    }

    public void FlagHoldingBaseReasonRespawn(BitStream stream)
    {
        byte team = stream.ReadByte();
        Flag.GetFriendlyFlag(team).ChangeStateHoldingBaseReasonRespawn();
    }

    public void FlagHoldingBaseReasonReturned(BitStream stream)
    {
        byte team = stream.ReadByte();
        Flag.GetFriendlyFlag(team).ChangeStateHoldingBaseReasonReturned();
    }

    public void FlagHoldingBaseReasonDelivered(BitStream stream)
    {
        byte team = stream.ReadByte();
        Flag.GetFriendlyFlag(team).ChangeStateHoldingBaseReasonDelivered();
    }

    public void FlagHoldingEnemy(BitStream stream)
    {
        byte team = stream.ReadByte();
        int playerId = stream.ReadInt32();

        Flag.GetFriendlyFlag(team).ChangeStateHoldingEnemy(playerId);
    }

    public void FlagDropped(BitStream stream)
    {
        byte team = stream.ReadByte();
        Vector3 position = stream.ReadVector3();

        Flag.GetFriendlyFlag(team).ChangeStateDropped(position);
	}

    /// <summary>
    /// Launches smoke forward and 30° upward from the turret, landing at the first hit within 10
    /// units or at 10 units. Returns the launcher cooldown: the base 120 after upgrade effects.
    /// </summary>
    public float ShootSmoke()
    {
        Vector3 direction = turret.TransformDirection(Quaternion.Euler(-30, 0, 0) * Vector3.forward);
        Vector3 initalPoint = turret.position;

        RaycastHit hit;

        float dist = Physics.Raycast(initalPoint, direction, out hit, 10) ? hit.distance : 10;
        SendRPC(RPCs.ShootSmoke, RPCMode.All, initalPoint, direction, dist);

        return UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.SmokeLauncherFiringRate, 120, effects);
    }

    public void Sink()
    {
        SendRPC(RPCs.Sink, RPCMode.Server);
    }

    #endregion

    /// <summary>
    /// Gives a 3 s window after death before hiding the unit and showing statistics; if the round
    /// ended meanwhile, the unit is left as is.
    /// </summary>
    private IEnumerator DeathTime()
    {
        yield return new WaitForSeconds(3);
        if (Game.Instance.roundRuns)
        {
            ChangeState(UnitState.Invisible);
            Game.Instance.ShowPlayersStatistics();
        }
    }

    #region RPC Senders
    public void SelectTeam(byte team)
    {
        SendRPC(RPCs.SelectTeam, RPCMode.Server, team);
    }

    public void ContactBonus(ulong bonusID)
    {
        SendRPC(UnitGameLogic.RPCs.GetBonus, RPCMode.Server, bonusID);
    }

	public void Respawn()
	{
        Debug.Log("Respawn start");
		SendRPC(RPCs.Respawn, RPCMode.Server);
	}

    public void ForTesting()
    {
        SendRPC(RPCs.Impact, RPCMode.Server, player.online.networkPlayer.id, false, (byte)10, (ushort)10, (byte)90);
    }

    #endregion RPC Senders


    /// <summary>
    /// Runs every 0.5 s. Bonuses beyond 15 units are skipped; for the rest the contact distance is
    /// the unit's bounds extent in the bonus direction plus 2.
    /// </summary>
    private void VerifyBonusCollisions()
    {
        foreach(ulong bonusID in Game.Instance.bonuses.Keys)
        {
            var bonusTransform = Game.Instance.bonuses[bonusID];

            if (Vector3.Distance(bonusTransform.position, transform.position) > 15f)
                continue;

            var deltaBonusPos =  bonusTransform.position - transform.TransformPoint(unitData.bonusClollisionBounds.center);

            // The sine of the angle from the unit's up axis weights the horizontal extents and its
            // cosine the vertical one, approximating an ellipsoid around the bounds centre.
            float angleUpToDelta = Mathf.Deg2Rad * Vector3.Angle(transform.up, deltaBonusPos);
            float angleVertical = Mathf.Sin(angleUpToDelta);

            Vector3 forwardNoVertical = transform.forward;
            forwardNoVertical.y = 0f;
            deltaBonusPos.y = 0;
            float angleHorizontal = Mathf.Deg2Rad * Vector3.Angle(forwardNoVertical, deltaBonusPos);


            // Example: a bonus straight ahead at bounds height has 90° to up and 0° horizontally,
            // so the radius is extents.z; directly to the side it is extents.x.
            var radius = new Vector3(
                Mathf.Sin(angleHorizontal) * angleVertical * unitData.bonusClollisionBounds.extents.x,
                Mathf.Cos(angleUpToDelta) * unitData.bonusClollisionBounds.extents.y,
                Mathf.Cos(angleHorizontal) * angleVertical * unitData.bonusClollisionBounds.extents.z
                ).magnitude;

            // A bonus inside range is reported to the server on every pass until it is removed
            // from the bonus list.
            if (Vector3.Distance(bonusTransform.position, transform.position) < 2f + radius)
                ContactBonus(bonusID);
        }
    }
}
