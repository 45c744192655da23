// Stand-in for the game's game server, its battle events: hits (damage from DefenceDatabase and UpgradesInfo),
// modules and fire, ramming, sinking, deaths with frags and experience. Plain rules of the stand-in, named below.
using System;
using System.Collections.Generic;
using System.Linq;
using Tanktastic;
using uLink;
using UnityEngine;

namespace Servers
{
	public partial class GameServer
	{
		// A shell meeting the armour at less than this many degrees from its surface ricochets (GetRicochetAngle).
		public const float ricochetAngle = 20;
		// Chances of a real hit damaging a module, and of an explosive hit setting the unit on fire; their seconds.
		public const double moduleChance = 0.25, fireChance = 0.15;
		public const float moduleSeconds = 10;
		public const byte fireSeconds = 8;

		// The chances that the stand-in draws (protections, modules, fire); a test may set its own.
		public System.Random random = new System.Random(1);

		// What a player earned in the round: experience and silver reach the lobby at the round's end.
		public class Tally
		{
			public uint experience;
			public uint silver;
		}
		public readonly Dictionary<Peer, Tally> tallies = new Dictionary<Peer, Tally>();

		public Tally TallyOf(Peer peer)
		{
			Tally tally;
			if (!tallies.TryGetValue(peer, out tally))
				tallies[peer] = tally = new Tally();
			return tally;
		}

		partial void Event(Peer peer, UnitGameLogic.RPCs id, BitStream args)
		{
			switch (id) {
				case UnitGameLogic.RPCs.Impact:
					Impact(peer, args);
					break;
				case UnitGameLogic.RPCs.Ram:
					Ram(peer, args.ReadSingle(), args.ReadInt32());
					break;
				case UnitGameLogic.RPCs.Sink:
					if (peer.state == UnitGameLogic.UnitState.Alive)
						Kill(peer, null);
					break;
				case UnitGameLogic.RPCs.GetBonus:
					GetBonus(peer, args.ReadUInt64());
					break;
			}
		}

		// Impact(int target, bool turret, Vector3 triangle centroid, float distance, byte angle from the normal, byte ammo,
		// float hit z, Vector3 hit point).
		void Impact(Peer shooter, BitStream args)
		{
			Peer target;
			if (!players.TryGetValue(args.ReadInt32(), out target) || !Hittable(shooter, target))
				return;
			bool turret = args.ReadBoolean();
			Vector3 centroid = args.ReadVector3();
			args.ReadSingle();
			float angle = args.ReadByte();
			WeaponController.AmmoType ammo = UpgradesInfo.GetAmmoTypeByName((WeaponController.AmmoName)args.ReadByte());
			float hitZ = args.ReadSingle();
			float damage = Damage(shooter, target, turret, centroid, angle, ammo, hitZ);
			if (damage > 0) {
				Hurt(target, shooter, damage);
				if (target.state == UnitGameLogic.UnitState.Alive)
					Harm(target, turret, ammo);
				return;
			}
			foreach (Peer to in players.Values)
				RPC(to, target, UnitGameLogic.RPCs.Impact, damage, target.health, shooter.player.id);
		}

		// Alive units, not the shooter's own, and not a teammate's in a team mode.
		bool Hittable(Peer shooter, Peer target)
		{
			return target != shooter && target.state == UnitGameLogic.UnitState.Alive && shooter.state == UnitGameLogic.UnitState.Alive
				&& (room.gameModeIsDM || target.team != shooter.team);
		}

		// Active protection stops missiles and rockets, spaced armour HEAT, by the target's chances; a kinetic shell at a
		// grazing angle ricochets. Otherwise the shooter's damage for the ammo (UpgradesInfo.GetModificatedDamage) against
		// the armour at the hit (DefenceDatabase's triangle, the target's upgrades, its slope for the ammo), scaled so that a
		// hit on average armour takes the target's average damage remaining.
		public float Damage(Peer shooter, Peer target, bool turret, Vector3 centroid, float angle, WeaponController.AmmoType ammo, float hitZ)
		{
			UnitDatabase data = ListUnitDatabase.GetUnitDatabase(target.unit.species);
			Dictionary<UpgradesInfo.EffectType, float> effects = UpgradesInfo.GetEffectsSummary(target.unit.species, target.unit.installedModifications);
			if ((ammo.isATM || ammo.isRocket) && random.NextDouble() < UpgradesInfo.GetSpecFloat(UpgradesInfo.IndependentSpecs.ActiveProtectionSystemChance, effects))
				return -100001;
			if ((ammo.isHEAT || ammo.isATM) && random.NextDouble() < UpgradesInfo.GetSpecFloat(UpgradesInfo.IndependentSpecs.SpacedArmor, effects))
				return -100002;
			if (ammo.isKinematic && ammo.GetRicochetAngle(angle) < ricochetAngle)
				return -100000;

			UnitDatabase shooterData = ListUnitDatabase.GetUnitDatabase(shooter.unit.species);
			float baseDamage = ammo.isATM ? shooterData.secondaryWeapon.damage : shooterData.primaryWeapon.damage;
			float triangle = DefenceDatabase.GetTriangleValue(target.unit.species, turret, centroid);
			float defence = UpgradesInfo.ComputeDefenceAtPoint(triangle, turret, hitZ, data.frontEdge, data.backEdge, effects);
			defence /= Mathf.Cos(ammo.GetNormalizedAngle(angle) * Mathf.Deg2Rad);
			float average = UpgradesInfo.ComputeAverageDefence(data.aveDefence, effects);
			DefenceDatabase.DefenceInfo info = DefenceDatabase.GetAbout(target.unit.species);
			float heavy = info == null ? 0 : (info.bodyTriangleDefence ?? new int[0]).Concat(info.turretTriangleDefence ?? new int[0]).DefaultIfEmpty(0).Max();
			float damage = UpgradesInfo.GetModificatedDamage(baseDamage, ammo, UpgradesInfo.GetEffectsSummary(shooter.unit.species, shooter.unit.installedModifications), defence, average, heavy);
			float remaining = UpgradesInfo.ComputeAverageDamageRemaining(data.aveDamageRemaining, target.unit.installedModifications, data.defenceUpgradeDamRemFactors, data.reactiveArmorUpgradeDamRemFactors);
			return Mathf.Round(damage * remaining * (defence > 0 ? Mathf.Min(average / defence, 2) : 1));
		}

		// The damage reaches the target (Impact, SetHealth) and the others (Impact); at 0 health the target dies.
		public void Hurt(Peer target, Peer by, float damage)
		{
			target.health = Mathf.Max(0, target.health - damage);
			foreach (Peer to in players.Values)
				RPC(to, target, UnitGameLogic.RPCs.Impact, damage, target.health, (by ?? target).player.id);
			RPC(target, target, UnitGameLogic.RPCs.SetHealth, target.health);
			if (target.health <= 0)
				Kill(target, by);
		}

		// By chance a module of the hit part (turret or chassis, from the unit's UnitDatabase) is damaged for some seconds,
		// and an explosive shell sets the unit on fire.
		void Harm(Peer target, bool turret, WeaponController.AmmoType ammo)
		{
			UnitIntegrity.Dependency part = turret ? UnitIntegrity.Dependency.Turret : UnitIntegrity.Dependency.Chassis;
			Module[] modules = ListUnitDatabase.GetUnitDatabase(target.unit.species).modules.Where(m => m.dependency == part).ToArray();
			if (modules.Length > 0 && random.NextDouble() < moduleChance) {
				byte module = (byte)modules[random.Next(modules.Length)].type;
				RPC(target, target, UnitGameLogic.RPCs.DamageModule, module, moduleSeconds);
				foreach (Peer to in players.Values)
					if (to != target)
						RPC(to, target, UnitGameLogic.RPCs.DamageModule, module, (byte)100);
			}
			if ((ammo.isExplosive || ammo.isHEAT) && random.NextDouble() < fireChance)
				foreach (Peer to in players.Values)
					RPC(to, target, UnitGameLogic.RPCs.Fire, fireSeconds);
		}

		// NPCs that the server holds, by view id, and their health; this stand-in starts none (no bots).
		public readonly Dictionary<int, float> npcs = new Dictionary<int, float>();

		// NPC_HitByPlayer(int player, AmmoName) on an NPC's view: the shooter's damage for the ammo; at 0 the NPC is gone
		// for all, and the shooter gets 10 experience.
		void NpcHit(Peer shooter, NetworkViewID view, BitStream args)
		{
			args.ReadInt32();
			WeaponController.AmmoType ammo = UpgradesInfo.GetAmmoTypeByName((WeaponController.AmmoName)args.ReadByte());
			if (!npcs.ContainsKey(view.id) || shooter.state != UnitGameLogic.UnitState.Alive)
				return;
			UnitDatabase data = ListUnitDatabase.GetUnitDatabase(shooter.unit.species);
			float damage = UpgradesInfo.GetModificatedDamage(ammo.isATM ? data.secondaryWeapon.damage : data.primaryWeapon.damage, ammo, UpgradesInfo.GetEffectsSummary(shooter.unit.species, shooter.unit.installedModifications), 0, 0, 0);
			if ((npcs[view.id] -= damage) > 0)
				return;
			npcs.Remove(view.id);
			foreach (Peer to in players.Values)
				Send(to, "Destroy", view, null);
			TallyOf(shooter).experience += 10;
		}

		// Ram(float relative km/h, int other): each unit takes the speed shared out by the other's part of their mass.
		void Ram(Peer peer, float speed, int otherId)
		{
			Peer other;
			if (!players.TryGetValue(otherId, out other) || !Hittable(peer, other))
				return;
			float mass = ListUnitDatabase.GetUnitDatabase(peer.unit.species).mass, otherMass = ListUnitDatabase.GetUnitDatabase(other.unit.species).mass;
			Hurt(other, peer, Mathf.Round(speed * mass / (mass + otherMass)));
			if (peer.state == UnitGameLogic.UnitState.Alive)
				Hurt(peer, other, Mathf.Round(speed * otherMass / (mass + otherMass)));
		}

		// Dead for all; the killer's frag (and its team's in TDM) and the victim's death for all, the feed, then the
		// killer's experience: 10 and the victim unit's combat efficiency index.
		public void Kill(Peer victim, Peer killer)
		{
			victim.health = 0;
			victim.state = UnitGameLogic.UnitState.Dead;
			foreach (Peer to in players.Values)
				RPC(to, victim, UnitGameLogic.RPCs.ChangeState, (byte)UnitGameLogic.UnitState.Dead);
			FlagCarrierDied(victim);
			bool frag = killer != null && killer != victim;
			if (frag) {
				killer.frags[killer.team]++;
				if (room.gameModeIsTDM)
					teamFrags[killer.team]++;
				foreach (Peer to in players.Values)
					RPC(to, killer, UnitGameLogic.RPCs.FragsUpdate, killer.frags[0], killer.frags[1], killer.frags[2]);
			}
			victim.deaths[victim.team]++;
			foreach (Peer to in players.Values)
				RPC(to, victim, UnitGameLogic.RPCs.DeathsUpdate, victim.deaths[0], victim.deaths[1], victim.deaths[2]);
			foreach (Peer to in players.Values)
				if (frag)
					RPC(to, to, UnitGameLogic.RPCs.UpdateFrags, teamFrags, killer.player.id, victim.player.id);
				else
					RPC(to, to, UnitGameLogic.RPCs.UpdateFrags, teamFrags);
			if (!frag)
				return;
			Tally tally = TallyOf(killer);
			uint gained = 10 + (uint)UpgradesInfo.GetCEIl(victim.unit.species, victim.unit.installedModifications, UpgradesInfo.GetEffectsSummary(victim.unit.species, victim.unit.installedModifications));
			tally.experience += gained;
			RPC(killer, killer, UnitGameLogic.RPCs.UpdateExp, gained, killer.profile.experience + tally.experience);
		}
	}
}
