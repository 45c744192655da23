/*
 * Serves as the abstract network base for units built on uLink. It exposes the unit's UnitData
 * fields through forwarding properties, and offers typed views of itself as owner, proxy or server
 * subclasses. All RPCs go through one RPC method, R: SendRPC puts the RPCs value first as a byte,
 * and R turns that byte back into an enum name and uses SendMessage to dispatch it to the method
 * of that name on this GameObject. The class also swaps unit shaders when thermal vision toggles,
 * shows the player's nickname in the HUD, and loads camouflage textures.
 */
using System.Collections;
using uLink;
using UnityEngine;
using static GameData.Vehicles;

public abstract class UnitGameLogic : uLink.MonoBehaviour
{
	public LODGroup lods;

	public SkinnedMeshRenderer[] renderers;

	private UnitData _unitData;

	public UnitData unitData
	{
		// Looks up UnitData once and caches it; later reads reuse the field.
		get { return _unitData ?? (_unitData = GetComponent<UnitData>()); }
	}

	public ChassisController ChassisController
	{
		get { return unitData.ChassisController; }
	}

	public WeaponController PrimaryWeapon
	{
		get { return unitData.PrimaryWeapon; }
	}

	public WeaponController SecondaryWeapon
	{
		get { return unitData.SecondaryWeapon; }
	}

	public Player player { get; set; }

	public float radarUpgrade = 1;

	private UnitGameLogic_owner _asOwner;

	public UnitGameLogic_owner asOwner
	{
		// The as cast gives null when this instance is a different subclass, and a null result is
		// looked up again on every read.
		get { return _asOwner ?? (_asOwner = this as UnitGameLogic_owner); }
	}

	private UnitGameLogic_proxy _asProxy;

	public UnitGameLogic_proxy asProxy
	{
		get { return _asProxy ?? (_asProxy = this as UnitGameLogic_proxy); }
	}

	private UnitGameLogic_server _asServer;

	public UnitGameLogic_server asServer
	{
		get { return _asServer ?? (_asServer = this as UnitGameLogic_server); }
	}

	public Species species
	{
		get { return unitData.species; }
	}

	/// <summary>
	/// Hides Component.transform behind UnitData's transform field, so it returns whatever UnitData
	/// holds.
	/// </summary>
	public Transform transform
	{
		get { return unitData.transform; }
	}

	public Transform turret
	{
		get { return unitData.turret; }
	}

	public Transform gun
	{
		get { return unitData.gun; }
	}

	public UnitState state { get; set; }

	/// <summary>
	/// SendRPC sends these values as a byte, so each name's position is its wire id: Shoot is 0 and
	/// ChangeState is 2. Inserting or reordering names changes every later id.
	/// </summary>
	public enum RPCs : byte
	{
		Shoot, Impact, ChangeState, FragsUpdate, DeathsUpdate, InRespawn, Move, SetHealth, SetTotalHealth, SelectTeam, Respawn, UpdateFrags, UpdateExp, UpdateRank, UpdateFlags, InitiateWeather, UpdateWeather, SetAllInfo, UnlockAchievement, BonusCreated, BonusDestroyed, GetBonus, Ping, RoundStart, RoundEnd, FlagDefault, FlagHoldingBaseReasonRespawn, FlagHoldingBaseReasonReturned, FlagHoldingBaseReasonDelivered, FlagHoldingEnemy, FlagDropped, ShootSmoke, Sink, SetRadarUpgrade, Destruction, DamageModule, Fire, Ram
	}

	/// <summary>
	/// Dead 0, Alive 1, Sleep 2, Invisible 3, JustSpawned 4, Break 5.
	/// </summary>
	public enum UnitState : byte
	{
		/// <summary>
		/// The numbers are sent as bytes and must stay fixed.
		/// </summary>
		Dead, Alive, Sleep, Invisible = 3, JustSpawned, Break
	}

	public enum ChassisSound : byte
	{
		Engine, Movement, Reload
	}

	public enum VisualUnitState : byte
	{
		Default, Dead, Thermal
	}

	protected virtual void Awake()
	{
		renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
		// The static event holds this subscription until OnDestroy removes it, so the two must
		// stay paired.
		ThermalVision.OnSwitch += OnThermalSwitch;
	}

	protected virtual void OnDestroy()
	{
		ThermalVision.OnSwitch -= OnThermalSwitch;
	}

	public void SendRPC(RPCs RPCname, uLink.RPCMode mode, params object[] args)
	{
		// The parameters are the RPC id byte followed by args; SendRPC(RPCs.ChangeState, mode, x)
		// sends [2, x] to R.
		object[] parameters = new object[args.Length + 1];
		parameters[0] = (byte)RPCname;
		for (int i = 0; i < args.Length; i++)
		{
			parameters[i + 1] = args[i];
		}
		networkView.RPC("R", mode, parameters);
	}

	[UnityEngine.RPC]
	public void R(byte method, uLink.BitStream stream, uLink.NetworkMessageInfo info)
	{
		// The receiving component needs a method named after the enum value that takes the
		// BitStream. DontRequireReceiver makes an unhandled id a silent no-op.
		SendMessage(((RPCs)method).ToString(), stream, SendMessageOptions.DontRequireReceiver);
	}

	private void OnThermalSwitch(bool switched)
	{
		SwitchMaterial();
	}

	protected void SwitchMaterial()
	{
		// Fewer than two renderers returns early, because the camouflage branch writes
		// renderers[0] and renderers[1].
		if (renderers == null || renderers.Length < 2)
		{
			return;
		}
		
		// Dead comes first. Alive and Invisible get thermal or camouflage shaders, while Sleep,
		// JustSpawned and Break leave the shaders unchanged.
		if (state == UnitState.Dead)
		{
			foreach (var smr in renderers)
			{
				smr.material.shader = Shader.Find("Tanktastic/Unit Dead");
			}
			return;
		}

		if (state == UnitState.Alive || state == UnitState.Invisible)
		{
			if (ThermalVision.Enabled)
			{
				foreach (var smr in renderers)
				{
					smr.material.shader = Shader.Find("Tanktastic/Unit with Thermal");
				}
			}
			else
			{
				// Units setting 1 (the default) gives the first two renderers the advanced
				// camouflage shader, and any other value gives them the basic one; the remaining
				// renderers always get the basic shader.
				renderers[0].material.shader = Shader.Find(PlayerPrefs.GetInt("settings.graphics.units", 1) == 1 ? "Tanktastic/Unit with Camouflage Advanced" : "Tanktastic/Unit with Camouflage Basic");
				renderers[1].material.shader = Shader.Find(PlayerPrefs.GetInt("settings.graphics.units", 1) == 1 ? "Tanktastic/Unit with Camouflage Advanced" : "Tanktastic/Unit with Camouflage Basic");
				for (int i = 2; i < renderers.Length; i++)
				{
					renderers[i].material.shader = Shader.Find("Tanktastic/Unit with Camouflage Basic");
				}
			}
		}
	}

	public virtual void ShowNickname()
	{
		if (OnlineClient.serverInstanceNull)
		{
			return;
		}

		if (OnlineClient.serverInstance.gameModeIsNotDM)
		{
			// Outside DM modes the nickname is skipped when either the local player or this unit's
			// player has team 0.
			if (Player.GetLocal().online.currentTeam == 0 || player.online.currentTeam == 0)
			{
				return;
			}
		}

		var p = player;

		// The colour is friendly when Player.CompareTeams(p, null) is true, and enemy otherwise.
		Game.Instance.showHudText.createHudText(p.online.networkPlayer.id, p.profile.username,
			Player.CompareTeams(p, null) ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor,
			p.local, transform, this, false, 0);

        Game.Instance.showHudText.UpdateNPCsColor();
	}

	/// <summary>
	/// Runs as a coroutine, so it does nothing until passed to StartCoroutine. Camo 5 loads
	/// Camouflages/camouflage_5. The texture goes into _CamoTex on this object's Renderer and on
	/// children LOD1, LOD2 and LOD3, which must all exist and each have a Renderer.
	/// </summary>
	public IEnumerator SetCamouflage(byte camo)
	{
		ResourceRequest load = Resources.LoadAsync<Texture>("Camouflages/camouflage_" + camo);
		yield return load;
		
		GetComponent<Renderer>().material.SetTexture("_CamoTex", (Texture)load.asset);
		GetComponent<Transform>().Find("LOD1").GetComponent<Renderer>().material.SetTexture("_CamoTex", (Texture)load.asset);
		GetComponent<Transform>().Find("LOD2").GetComponent<Renderer>().material.SetTexture("_CamoTex", (Texture)load.asset);
		GetComponent<Transform>().Find("LOD3").GetComponent<Renderer>().material.SetTexture("_CamoTex", (Texture)load.asset);
	}
}
