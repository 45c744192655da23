/*
 * Holds per-species upgrade tables (levels with silver and gold prices, prerequisites and effects)
 * and per-species base features in one ScriptableObject asset, and turns them into gameplay
 * numbers. Most static members read a single lazily loaded shared instance of that asset.
 * GetEffectsSummary folds a vehicle's installed modifications and its species features into one
 * EffectType-to-sum dictionary. The spec helpers, damage formulas and efficiency indices then read
 * that dictionary through GetEffectValue, which can soften large values. GetSpeciesUpgrades and
 * GetSpeciesFeatures insert an empty entry into the shared asset when a species is missing, and
 * the nested JSON class writes and rebuilds the upgrade table in a fixed property order that both
 * directions depend on.
 */
using System.Collections.Generic;
using System.Linq;
using Jboy;
using static Tanktastic.Unit;
using UnityEngine;

[System.Serializable]
public class UpgradesInfo : ScriptableObject
{
    /// <summary>
    /// Serialized on the asset; it is only written here, through the static FirstStart setter.
    /// </summary>
    public int _FirstStart;
    /// <summary>
    /// Write-only: assigning it loads the shared asset if needed and stores the value in
    /// _FirstStart.
    /// </summary>
    public static int FirstStart
    {
        set { Instance._FirstStart = value; }
    }

    /// <summary>
    /// Cache for the shared asset, filled on the first access to Instance.
    /// </summary>
    private static UpgradesInfo _Instance;
    private static UpgradesInfo Instance
    {
        get
        {
            // Loads the asset named "UpgradesInfo" from a Resources folder once and reuses it
            // afterwards; the as-cast gives null when no asset of this type is found at that path.
            if (_Instance == null)
                _Instance = Resources.Load("UpgradesInfo", typeof(UpgradesInfo)) as UpgradesInfo;

            return _Instance;
        }
    }

    /// <summary>
    /// Returns how many levels the species' upgrade of this type defines, or -1 when the species,
    /// its upgrade list or the upgrade type is missing, so -1 means not offered while 0 means
    /// offered but with no stored levels.
    /// </summary>
    public static int GetLevelCount(GameData.Vehicles.Species species, UpgradeType upgradeType)
    {
        SpeciesUpgradesContainer con = Instance.speciesUpgrades.Find(cont => cont.species == species);

        if (con == null)
            return -1;

        List<Upgrade> upgrades = con.upgrades;
        if (upgrades == null)
            return -1;

        Upgrade upg = upgrades.Find(upgrade => upgrade.upgradeType == upgradeType);
        if (upg == null)
            return -1;

        return upg.levels.Count;
    }

    /// <summary>
    /// Returns null on the same three misses as GetLevelCount; callers pass 1-based levels while
    /// the list is 0-based.
    /// </summary>
    public static Level GetLevel(GameData.Vehicles.Species species, UpgradeType upgradeType, int level)
    {
        SpeciesUpgradesContainer con = Instance.speciesUpgrades.Find(container => container.species == species);
        if (con == null)
            return null;

        List<Upgrade> upgrades = con.upgrades;
        if (upgrades == null)
            return null;

        Upgrade upg = upgrades.Find(upgrade => upgrade.upgradeType == upgradeType);
        if (upg == null)
            return null;

        // Out-of-range levels are clamped, not rejected: with 5 stored levels a request for 0
        // returns levels[0] and a request for 9 returns levels[4].
        level = Mathf.Clamp(level, 1, upg.levels.Count);
        return upg.levels[level - 1];
    }

    /// <summary>
    /// Lists the offered upgrade types in stored order. For an unknown species an empty container
    /// is added to the shared asset, and the recursive call then finds that container and returns
    /// an empty list, so the recursion is only one step deep.
    /// </summary>
    public static List<UpgradeType> GetSpeciesUpgrades(GameData.Vehicles.Species species)
    {
        SpeciesUpgradesContainer container = Instance.speciesUpgrades.Find(cont => cont.species == species);
        if (container == null)
        {
            Instance.speciesUpgrades.Add(new SpeciesUpgradesContainer() {
                species = species,
                upgrades = new List<Upgrade>()
            });
            return GetSpeciesUpgrades(species);
        }
        return container.upgrades.Select(upgrade => upgrade.upgradeType).ToList();
    }

    /// <summary>
    /// Builds a modification list with every offered upgrade set to its highest level, as given by
    /// GetLevelCount; for example, a Gun upgrade with 4 stored levels yields {type = Gun, level =
    /// 4}.
    /// </summary>
    public static List<global::Tanktastic.Unit.Modification> GetFullUpgrades(GameData.Vehicles.Species species)
    {
        return GetSpeciesUpgrades(species).Select(speciesUpgrade =>
            new global::Tanktastic.Unit.Modification {
                type = speciesUpgrade,
                level = (byte)GetLevelCount(species, speciesUpgrade)
            }
        ).ToList();
    }

    /// <summary>
    /// Effects stack across levels: every level from 1 up to the installed one adds its effects,
    /// not just the installed level. Example: MaxSpeed 5 at level 1 and 3 at level 2, with the
    /// upgrade at level 2, sums to 8, plus any species MaxSpeed feature. Without a table for the
    /// species, only the features are counted.
    /// </summary>
    public static Dictionary<EffectType, float> GetEffectsSummary(GameData.Vehicles.Species species, List<global::Tanktastic.Unit.Modification> upgrades)
    {
        // The capacity is only a sizing hint; the dictionary grows as needed.
        Dictionary<EffectType, float> effects = new Dictionary<EffectType, float>(upgrades.Count);
        
        var spCont = Instance.speciesUpgrades.Find(container => container.species == species);
        if (spCont != null)
            foreach (var upgrade in upgrades)
            {
                // A modification whose type the species does not offer contributes nothing.
                Upgrade u = spCont.upgrades.Find(upg => upg.upgradeType == upgrade.type);
                if (u == null)
                    continue;

                List<Level> levels = u.levels;
                // Level 0 adds nothing, and a level above the stored count stops at the last
                // stored level instead of failing.
                for (int i = 1; i <= upgrade.level; i++)
                {
                    if (i > levels.Count)
                        break;

                    // A key enters the result whenever any included level lists that effect, even
                    // with value 0; this matters to GetSpecBool, which checks presence only.
                    foreach (Effect effect in levels[i - 1].effects)
                        if (effects.ContainsKey(effect.type))
                            effects[effect.type] += effect.value;
                        else
                            effects.Add(effect.type, effect.value);
                }
            }
        
        // For an unseen species this call also adds an empty features entry to the shared asset.
        List<Effect> speciesFeatures = GetSpeciesFeatures(species);
        foreach (var speciesFeature in speciesFeatures)
            if (effects.ContainsKey(speciesFeature.type))
                effects[speciesFeature.type] += speciesFeature.value;
            else
                effects.Add(speciesFeature.type, speciesFeature.value);
        
        return effects;
    }

    /// <summary>
    /// Maps each of the 24 UpgradeType members to a short code. The codes are all distinct, so the
    /// reverse lookup in GetUpgradeTypeByDBCode resolves to exactly one type.
    /// </summary>
    private static readonly Dictionary<UpgradeType, string> upgradeTypeDBCode = new Dictionary<UpgradeType, string>(){
        {
            UpgradeType.Default,
            "default"
        },
        {
            UpgradeType.Defence,
            "d"
        },
        {
            UpgradeType.ReactiveArmor,
            "ra"
        },
        {
            UpgradeType.SpacedArmor,
            "sa"
        },
        {
            UpgradeType.ActiveProtectionSystem,
            "aps"
        },
        {
            UpgradeType.ETU,
            "etu"
        },
        {
            UpgradeType.TurretEngine,
            "te"
        },
        {
            UpgradeType.ChargingSystem,
            "chs"
        },
        {
            UpgradeType.ATMLauncher,
            "atml"
        },
        {
            UpgradeType.SmokeLauncher,
            "sgl"
        },
        {
            UpgradeType.Gun,
            "g"
        },
        {
            UpgradeType.Chassis,
            "c"
        },
        {
            UpgradeType.Radar,
            "rr"
        },
        {
            UpgradeType.Radio,
            "ro"
        },
        {
            UpgradeType.CrewSafety,
            "cs"
        },
        {
            UpgradeType.NightVisionSight,
            "nv"
        },
        {
            UpgradeType.ThermalImagingSight,
            "ti"
        },
        {
            UpgradeType.AP,
            "ap"
        },
        {
            UpgradeType.APDS,
            "apds"
        },
        {
            UpgradeType.HE,
            "he"
        },
        {
            UpgradeType.HEAT,
            "heat"
        },
        {
            UpgradeType.ATM,
            "atm"
        },
        {
            UpgradeType.SmokeGrenade,
            "sg"
        },
        {
            UpgradeType.Rocket,
            "r"
        }
    };


    /// <summary>
    /// Notes on how each effect's value is meant, with one entry per EffectType member. They match
    /// how the formulas read the values: FiringRate is a percentage turned into a fraction, while
    /// SmokeLauncherFiringRate is subtracted raw.
    /// </summary>
    public static readonly Dictionary<EffectType, string> effectDescriptions = new Dictionary<EffectType, string>(){
        {
            EffectType.Default,
            string.Empty
        },
        {
            EffectType.DefenceFront,
            "+ points"
        },
        {
            EffectType.DefenceBack,
            "+ points"
        },
        {
            EffectType.DefenceTurret,
            "+ points"
        },
        {
            EffectType.ReactiveArmor,
            "+ points"
        },
        {
            EffectType.SpacedArmor,
            "+ points"
        },
        {
            EffectType.ActiveProtectionSystemChance,
            "%: min 0, max 100"
        },
        {
            EffectType.MaxSpeed,
            "+ km/h"
        },
        {
            EffectType.TurretRotationSpeed,
            "+ deg/s"
        },
        {
            EffectType.FiringRate,
            "+% of base shots/min"
        },
        {
            EffectType.ATMLauncherInstalled,
            "value indifferent"
        },
        {
            EffectType.ATMLauncherFiringRate,
            "+% of base shots/min"
        },
        {
            EffectType.SmokeLauncherInstalled,
            "value indifferent"
        },
        {
            EffectType.SmokeLauncherFiringRate,
            "- reloading time secs"
        },
        {
            EffectType.TransmissionFactor,
            "+% of base gearbox params"
        },
        {
            EffectType.KineticArmorPiercing,
            "+ points"
        },
        {
            EffectType.Accuracy,
            "-% of base spread"
        },
        {
            EffectType.RadarRadius,
            "+% of base"
        },
        {
            EffectType.RadioInstalled,
            "value indifferent"
        },
        {
            EffectType.Health,
            "+ points"
        },
        {
            EffectType.Damage,
            "+ points"
        },
        {
            EffectType.Chassis,
            "value must be \"1\""
        },
        {
            EffectType.NVSUnlocked,
            "value indifferent"
        },
        {
            EffectType.TISUnlocked,
            "value indifferent"
        },
        {
            EffectType.APUnlocked,
            "value indifferent"
        },
        {
            EffectType.APArmorPiercing,
            "+ points"
        },
        {
            EffectType.APDSUnlocked,
            "value indifferent"
        },
        {
            EffectType.APDSArmorPiercing,
            "+ points"
        },
        {
            EffectType.HEUnlocked,
            "value indifferent"
        },
        {
            EffectType.HEArmorPiercing,
            "+ points"
        },
        {
            EffectType.HEATUnlocked,
            "value indifferent"
        },
        {
            EffectType.HEATArmorPiercing,
            "+ points"
        },
        {
            EffectType.ATMUnlocked,
            "value indifferent"
        },
        {
            EffectType.ATMMissileSpeed,
            "+ km/h"
        },
        {
            EffectType.ATMArmorPiercing,
            "+ points"
        },
        {
            EffectType.RocketUnlocked,
            "+% of base"
        },
        {
            EffectType.RocketArmorPiercing,
            "+ points"
        }
    };

    /// <summary>
    /// Display suffix per EffectType: "%" where the value is read as a percentage and empty
    /// otherwise. Every EffectType member has an entry.
    /// </summary>
    public static readonly Dictionary<EffectType, string> effectSuffixes = new Dictionary<EffectType, string>(){
        {
            EffectType.Default,
            string.Empty
        },
        {
            EffectType.DefenceFront,
            string.Empty
        },
        {
            EffectType.DefenceBack,
            string.Empty
        },
        {
            EffectType.DefenceTurret,
            string.Empty
        },
        {
            EffectType.ReactiveArmor,
            string.Empty
        },
        {
            EffectType.SpacedArmor,
            string.Empty
        },
        {
            EffectType.ActiveProtectionSystemChance,
            "%"
        },
        {
            EffectType.MaxSpeed,
            string.Empty
        },
        {
            EffectType.TurretRotationSpeed,
            string.Empty
        },
        {
            EffectType.FiringRate,
            "%"
        },
        {
            EffectType.ATMLauncherInstalled,
            string.Empty
        },
        {
            EffectType.ATMLauncherFiringRate,
            "%"
        },
        {
            EffectType.SmokeLauncherInstalled,
            string.Empty
        },
        {
            EffectType.SmokeLauncherFiringRate,
            string.Empty
        },
        {
            EffectType.TransmissionFactor,
            "%"
        },
        {
            EffectType.KineticArmorPiercing,
            string.Empty
        },
        {
            EffectType.Accuracy,
            "%"
        },
        {
            EffectType.RadarRadius,
            "%"
        },
        {
            EffectType.RadioInstalled,
            string.Empty
        },
        {
            EffectType.Health,
            string.Empty
        },
        {
            EffectType.Damage,
            string.Empty
        },
        {
            EffectType.Chassis,
            string.Empty
        },
        {
            EffectType.NVSUnlocked,
            string.Empty
        },
        {
            EffectType.TISUnlocked,
            string.Empty
        },
        {
            EffectType.APUnlocked,
            string.Empty
        },
        {
            EffectType.APArmorPiercing,
            string.Empty
        },
        {
            EffectType.APDSUnlocked,
            string.Empty
        },
        {
            EffectType.APDSArmorPiercing,
            string.Empty
        },
        {
            EffectType.HEUnlocked,
            string.Empty
        },
        {
            EffectType.HEArmorPiercing,
            string.Empty
        },
        {
            EffectType.HEATUnlocked,
            string.Empty
        },
        {
            EffectType.HEATArmorPiercing,
            string.Empty
        },
        {
            EffectType.ATMUnlocked,
            string.Empty
        },
        {
            EffectType.ATMMissileSpeed,
            string.Empty
        },
        {
            EffectType.ATMArmorPiercing,
            string.Empty
        },
        {
            EffectType.RocketUnlocked,
            string.Empty
        },
        {
            EffectType.RocketArmorPiercing,
            string.Empty
        }
    };


    /// <summary>
    /// Reverse lookup by linear scan with a case-sensitive comparison; LINQ's First throws
    /// InvalidOperationException when no code matches.
    /// </summary>
    public static UpgradeType GetUpgradeTypeByDBCode(string dbCode)
    {
        return upgradeTypeDBCode.First(kvp => kvp.Value == dbCode).Key;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a type that has no code.
    /// </summary>
    public static string GetDBCodeByUpgradeType(UpgradeType upgradeType)
    {
        return upgradeTypeDBCode[upgradeType];
    }

    /// <summary>
    /// Contains every UpgradeType except Default and SmokeGrenade; it is a public mutable static
    /// list, so a change made anywhere is seen by all readers.
    /// </summary>
    public static List<UpgradeType> permittedUpgradeTypes = new List<UpgradeType>()
    {
        UpgradeType.Chassis,
        UpgradeType.ETU,
        UpgradeType.Gun,
        UpgradeType.CrewSafety,
        UpgradeType.ChargingSystem,
        UpgradeType.TurretEngine,
        UpgradeType.Defence,
        UpgradeType.ReactiveArmor,
        UpgradeType.SpacedArmor,
        UpgradeType.ActiveProtectionSystem,
        UpgradeType.ATMLauncher,
        UpgradeType.Radar,
        UpgradeType.SmokeLauncher,
        UpgradeType.Radio,
        UpgradeType.NightVisionSight,
        UpgradeType.ThermalImagingSight,
        UpgradeType.AP,
        UpgradeType.APDS,
        UpgradeType.HE,
        UpgradeType.HEAT,
        UpgradeType.ATM,
        UpgradeType.Rocket
    };

    /// <summary>
    /// One species' upgrade table; GetSpeciesUpgrades and the JSON reader create these with an
    /// empty upgrades list.
    /// </summary>
    [System.Serializable]
    public class SpeciesUpgradesContainer
    {
        public GameData.Vehicles.Species species;
        public List<Upgrade> upgrades;
    }

    /// <summary>
    /// Base effects a species has regardless of upgrades; GetEffectsSummary adds them after the
    /// upgrade effects.
    /// </summary>
    [System.Serializable]
    public class SpeciesFeaturesContainer
    {
        public GameData.Vehicles.Species species;
        public List<Effect> features;
    }

    /// <summary>
    /// An upgrade type with its ordered levels, where levels[0] is level 1.
    /// </summary>
    [System.Serializable]
    public class Upgrade
    {
        public UpgradeType upgradeType;
        public List<Level>
            levels = new List<Level>();
    }

    /// <summary>
    /// One purchasable level: its prices, its prerequisites, and effects that GetEffectsSummary
    /// stacks with the effects of every lower level.
    /// </summary>
    [System.Serializable]
    public class Level
    {
        public int priceSilver;
        public int priceGold;

        public List<Requirement>
            requirements = new List<Requirement>();

        public List<Effect>
            effects = new List<Effect>();
    }

    /// <summary>
    /// A prerequisite of another upgrade type at a minimum level; Serializer writes only those
    /// whose level is above 1 and whose type is not Default.
    /// </summary>
    [System.Serializable]
    public class Requirement
    {
        public UpgradeType type;
        public int level;
    }

    /// <summary>
    /// Raw effect value in the unit that effectDescriptions gives; GetEffectValue decides whether
    /// it is read as a percentage and whether it is softened.
    /// </summary>
    [System.Serializable]
    public class Effect
    {
        public EffectType type;
        public float value;
    }

    /// <summary>
    /// Filled from the asset's serialized data; GetSpeciesUpgrades extends this list at run time,
    /// and Deserializer replaces it.
    /// </summary>
    [SerializeField]
    public List<SpeciesUpgradesContainer>
        speciesUpgrades = null;

    /// <summary>
    /// Filled from the asset's serialized data and extended at run time by GetSpeciesFeatures.
    /// </summary>
    [SerializeField]
    public List<SpeciesFeaturesContainer>
        speciesFeatures = null;

    /// <summary>
    /// Returns the stored feature list itself, so a caller that changes it changes the shared
    /// asset; an unknown species gets an empty entry added, and the one-step recursion then returns
    /// it.
    /// </summary>
    public static List<Effect> GetSpeciesFeatures(GameData.Vehicles.Species species)
    {
        var spCont = Instance.speciesFeatures.Find(container => container.species == species);
        if (spCont == null)
        {
            Instance.speciesFeatures.Add(new SpeciesFeaturesContainer() {species = species, features = new List<Effect>()});
            return GetSpeciesFeatures(species);
        }

        return spCont.features;
    }

    /// <summary>
    /// Applies summed effects to a base spec. Health, TurretRotationSpeed and ATMMissileSpeed add
    /// the raw value, and SmokeLauncherFiringRate subtracts it. The two firing rates divide by 1 +
    /// percent/100, so +20 turns 6 into 5 and -20 (softened to -19) turns 6 into about 7.41.
    /// Gearbox and other unhandled specs log an error and return the input.
    /// </summary>
    public static float ModificateSpecFloat(DependentSpecs spec, float specValue, Dictionary<EffectType, float> effects)
    {
        switch (spec)
        {
            case DependentSpecs.Health:
                return specValue + GetEffectValue(EffectType.Health, effects, false, false);
            case DependentSpecs.MaxSpeed:
                // MaxSpeed is softened in both directions: +20 becomes (1 - 0.9^2)·100 = 19 %, so
                // a base of 50 becomes 59.5, and -20 becomes -19 %, giving 40.5.
                return specValue * (1 + GetEffectValue(EffectType.MaxSpeed, effects, true, true, true));
            case DependentSpecs.TurretRotationSpeed:
                return specValue + GetEffectValue(EffectType.TurretRotationSpeed, effects, false, false);
            case DependentSpecs.FiringRate:
                return specValue / (1 + GetEffectValue(EffectType.FiringRate, effects));
            case DependentSpecs.ATMLauncherFiringRate:
                return specValue / (1 + GetEffectValue(EffectType.ATMLauncherFiringRate, effects));
            case DependentSpecs.SmokeLauncherFiringRate:
                return specValue - GetEffectValue(EffectType.SmokeLauncherFiringRate, effects, false, false);
            case DependentSpecs.ATMMissileSpeed:
                return specValue + GetEffectValue(EffectType.ATMMissileSpeed, effects, false, false);
            default:
                Debug.LogError("Not implemented!");
                return specValue;
        }
    }

    /// <summary>
    /// Only Gearbox is handled. The first five elements are scaled in place by the softened
    /// TransmissionFactor multiplier, so the caller's own array changes and is also returned. An
    /// array shorter than five elements throws IndexOutOfRangeException, and other specs return the
    /// array untouched.
    /// </summary>
    public static float[] ModificateSpecFloatArray(DependentSpecs spec, float[] specValue, Dictionary<EffectType, float> effects)
    {
        switch (spec)
        {
            case DependentSpecs.Gearbox:
                float[] trans = specValue;
                float transFactor = 1 + GetEffectValue(EffectType.TransmissionFactor, effects, true, true, true);
                trans[0] *= transFactor;
                trans[1] *= transFactor;
                trans[2] *= transFactor;
                trans[3] *= transFactor;
                trans[4] *= transFactor;
                return specValue;
            default:
                return specValue;
        }
    }

    /// <summary>
    /// Reads specs that have no base value. SpacedArmor and ActiveProtectionSystemChance come back
    /// as unsoftened fractions (30 gives 0.3), and Chassis comes back raw. Accuracy is a fraction
    /// with negatives softened, and RadarRadius is a multiplier (+25 gives 1.25). Unhandled specs
    /// log and return 0.
    /// </summary>
    public static float GetSpecFloat(IndependentSpecs spec, Dictionary<EffectType, float> effects)
    {
        switch (spec)
        {
            case IndependentSpecs.SpacedArmor:
                return GetEffectValue(EffectType.SpacedArmor, effects, true, false);
            case IndependentSpecs.ActiveProtectionSystemChance:
                return GetEffectValue(EffectType.ActiveProtectionSystemChance, effects, true, false);
            case IndependentSpecs.Chassis:
                return GetEffectValue(EffectType.Chassis, effects, false, false);
            case IndependentSpecs.Accuracy:
                return GetEffectValue(EffectType.Accuracy, effects);
            case IndependentSpecs.RadarRadius:
                return 1 + GetEffectValue(EffectType.RadarRadius, effects);
            default:
                Debug.LogError("Not implemented!");
                return 0f;
        }
    }

    /// <summary>
    /// Returns Damage summary by ammo type and EffectType.Damage in argument "shooterEffects"
    /// </summary>
    /// <param name="baseDamage">Base damage of shooter's gun.</param>
    /// <param name="shooterEffects">Effects of shooter</param>
    /// <param name="upgradedDefence">Defence of target</param>
    /// <param name="shooterMediumDefence">Medium defence of target</param>
    /// <param name="shooterHeavyDefence">Heavy defence of target</param>
    public static float GetModificatedDamage(float baseDamage, WeaponController.AmmoType ammoType, Dictionary<EffectType, float> shooterEffects, float upgradedDefence, float shooterMediumDefence, float shooterHeavyDefence)
    {
        // Read raw with no softening in either direction, so a negative Damage lowers every shot
        // linearly.
        float damage = GetEffectValue(EffectType.Damage, shooterEffects, false, false); //Base effect of damage for every ammo

        // Default ammo stands for a generic shot: gun damage plus Damage plus only the best of the
        // six ammo-family piercing bonuses, each with negatives softened. Example: base 100,
        // Damage 10, AP 15 and HEAT 25 give 135. This path returns before the defence scaling.
        if (ammoType.isDefault)
        {
            float kAP = GetEffectValue(EffectType.APArmorPiercing, shooterEffects, false);
            float kAPDS = GetEffectValue(EffectType.APDSArmorPiercing, shooterEffects, false);
            float kHE = GetEffectValue(EffectType.HEArmorPiercing, shooterEffects, false);
            float kHEAT = GetEffectValue(EffectType.HEATArmorPiercing, shooterEffects, false);
            float kRocket = GetEffectValue(EffectType.RocketArmorPiercing, shooterEffects, false);
            float kATM = GetEffectValue(EffectType.ATMArmorPiercing, shooterEffects, false);

            return damage + baseDamage + Mathf.Max(kAP, kAPDS, kHE, kHEAT, kRocket, kATM);
        }

        //Damage by warhead parameters
        if (ammoType.isAP)
            damage += baseDamage + GetEffectValue(EffectType.KineticArmorPiercing, shooterEffects, false)
                + GetEffectValue(EffectType.APArmorPiercing, shooterEffects, false);
        else if (ammoType.isAPDS)
            damage += baseDamage + GetEffectValue(EffectType.KineticArmorPiercing, shooterEffects, false)
                + GetEffectValue(EffectType.APDSArmorPiercing, shooterEffects, false);
        else if (ammoType.isHE)
            damage += baseDamage + GetEffectValue(EffectType.HEArmorPiercing, shooterEffects, false);
        else if (ammoType.isHEAT)
            damage += (baseDamage + GetEffectValue(EffectType.HEATArmorPiercing, shooterEffects, false)) * 1.4f;
        else if (ammoType.isRocket)
            damage += baseDamage + GetEffectValue(EffectType.RocketArmorPiercing, shooterEffects, false);
        else if (ammoType.isATM)
            damage += baseDamage * 2.8f + GetEffectValue(EffectType.ATMArmorPiercing, shooterEffects, false);

        //Reducing damage on heavy armor by light ammo
        if (shooterHeavyDefence != 0 && shooterMediumDefence != 0)
        {
            // Scaling runs only when both reference defences are nonzero, so callers passing 0
            // skip it. With medium 100, heavy 200 and target defence 150 the ratio is 0.5: APDS
            // gets 0.8·clamp(1.25) = 1.0 and explosive ammo gets 1.2·clamp(0.8) = 0.96. APDS is
            // tested first, so it never takes the explosive branch.
            if (ammoType.isAPDS)
                damage *= 0.8f * Mathf.Clamp(1 + 0.5f * (upgradedDefence - shooterMediumDefence) / (shooterHeavyDefence - shooterMediumDefence), 0.5f, 1.7f);
            else if (ammoType.isExplosive)
                damage *= 1.2f * Mathf.Clamp(1 - 0.4f * (upgradedDefence - shooterMediumDefence) / (shooterHeavyDefence - shooterMediumDefence), 0.5f, 1.2f);
        }

        // For specific ammo: AP and APDS add KineticArmorPiercing plus their own piercing bonus;
        // HEAT multiplies (base + HEAT piercing) by 1.4; ATM multiplies only the base by 2.8
        // before adding its piercing bonus. An ammo type with none of these flags returns just the
        // Damage effect.
        return damage;
    }
    
    /// <summary>
    /// Each flag depends only on whether the key exists in effects, and the value is ignored, which
    /// fits the "value indifferent" descriptions. Unhandled specs log and return false.
    /// </summary>
    public static bool GetSpecBool(IndependentSpecs spec, Dictionary<EffectType, float> effects)
    {
        switch (spec)
        {
            case IndependentSpecs.NVSUnlocked:
                return GetEffectPresence(EffectType.NVSUnlocked, effects);
            case IndependentSpecs.TISUnlocked:
                return GetEffectPresence(EffectType.TISUnlocked, effects);
            case IndependentSpecs.ATMLauncherInstalled:
                return GetEffectPresence(EffectType.ATMLauncherInstalled, effects);
            case IndependentSpecs.SmokeLauncherInstalled:
                return GetEffectPresence(EffectType.SmokeLauncherInstalled, effects);
            case IndependentSpecs.RadioInstalled:
                return GetEffectPresence(EffectType.RadioInstalled, effects);
            case IndependentSpecs.APUnlocked:
                return GetEffectPresence(EffectType.APUnlocked, effects);
            case IndependentSpecs.APDSUnlocked:
                return GetEffectPresence(EffectType.APDSUnlocked, effects);
            case IndependentSpecs.HEUnlocked:
                return GetEffectPresence(EffectType.HEUnlocked, effects);
            case IndependentSpecs.HEATUnlocked:
                return GetEffectPresence(EffectType.HEATUnlocked, effects);
            case IndependentSpecs.ATMUnlocked:
                return GetEffectPresence(EffectType.ATMUnlocked, effects);
            case IndependentSpecs.RocketUnlocked:
                return GetEffectPresence(EffectType.RocketUnlocked, effects);
            default:
                Debug.LogError("Not implemented!");
                return false;
        }
    }

    /// <summary>
    /// Returns one summed effect, 0 when the key is absent or effects is null. Softening maps
    /// values onto a geometric curve before the optional division by 100: -20 gives -19 and -100
    /// gives about -65.1, so reductions approach but never reach -100. On the positive side, 10
    /// stays 10, 20 gives 19 and 100 gives about 65.1.
    /// </summary>
    private static float GetEffectValue(EffectType effectType, IDictionary<EffectType, float> effects, bool percentage = true, bool reduceNegative = true, bool reducePositive = false)
    {
        if (effects == null)
            return 0f;

        float value;
        // TryGetValue leaves value at 0 for a missing key, which is what makes absent effects
        // neutral.
        effects.TryGetValue(effectType, out value);

        if (reduceNegative && value < 0f)
            value = (Mathf.Pow(0.9f, value/(-10)) - 1)*100;

        if (reducePositive && value > 0f)
            value = (1 - Mathf.Pow(0.9f, value / 10))*100;

        if (percentage)
            value /= 100f;

        return value;
    }

    /// <summary>
    /// Presence only: a stored value of 0 still counts as present.
    /// </summary>
    private static bool GetEffectPresence(EffectType effectType, IDictionary<EffectType, float> effects)
    {
        return effects != null && effects.ContainsKey(effectType);
    }

    /// <summary>
    /// cd3 is the time to empty a clip and reload, as computed in GetCEIg. Most branches use damage
    /// / (cd1·cd3 / (a·cd3 + b·cd1)), which equals damage·(a/cd1 + b/cd3). With the default a = 0.8
    /// and b = 0.2, damage 100, cd1 2 and cd3 10 give 100·(0.4 + 0.02) = 42. type60 and raketen2
    /// are tested before the clip-size check, so their formulas apply whatever the clip size.
    /// </summary>
    public static float GetDPS(GameData.Vehicles.Species species, float damage, float cd1, float cd2, float cd3, UnitDatabase unitDatabase)
    {
        // This initial value is always overwritten by one of the branches below.
        float modDamage = 1;

        if (species == GameData.Vehicles.Species.type60)
            modDamage = 1.6f * damage / cd3;
        else if(species == GameData.Vehicles.Species.raketen2)
            modDamage = damage / cd1 * 2.8f;
        else if (unitDatabase.primaryWeapon.clipSize == 1 || species == GameData.Vehicles.Species.amx13 || species == GameData.Vehicles.Species.zsu23)
            modDamage = damage / cd1;
        else if (species == GameData.Vehicles.Species.fv102)
            modDamage = damage * 2.8f / (cd1 * cd3 / (cd3 * 0.8f + cd1 * 0.2f));
        else if (species == GameData.Vehicles.Species.m270 || species == GameData.Vehicles.Species.k9thunder)
            modDamage = damage / (cd1 * cd3 / (cd3 * 0.8f + cd1 * 0.2f));
        else if (species == GameData.Vehicles.Species.marder1 || species == GameData.Vehicles.Species.type89ifv || species == GameData.Vehicles.Species.bmpt)
            modDamage = damage / (cd1 * cd3 / (cd3 * 0.6f + cd1 * 0.4f));
        else if (species == GameData.Vehicles.Species.tos1a || species == GameData.Vehicles.Species.m42duster)
            modDamage = damage / (cd1 * cd3 / (cd3 * 0.5f + cd1 * 0.5f));
        else if (species == GameData.Vehicles.Species.m50)
            modDamage = damage / (cd1 * cd3 / (cd3 * 0.4f + cd1 * 0.6f));
        else
            modDamage = damage / (cd1 * cd3 / (cd3 * 0.8f + cd1 * 0.2f));

        return modDamage;
    }

    /// <summary>
    /// Combat efficiency index. It loads the species' UnitDatabase from Resources by species name
    /// and computes gun DPS with default ammo and zero defences, which skips the armor scaling in
    /// GetModificatedDamage. It optionally blends in the missile launcher, multiplies by effective
    /// health and the unit's base multiplier, then by speed, turret and silhouette factors, and
    /// finally divides by 1000.
    /// </summary>
    public static float GetCEIg(GameData.Vehicles.Species species, List<global::Tanktastic.Unit.Modification> upgrades, Dictionary<EffectType, float> effects)
    {
        UnitDatabase unitDatabase = Resources.Load("UnitDatabase/" + species, typeof(UnitDatabase)) as UnitDatabase; //HACK
        float primaryDamage = GetModificatedDamage(unitDatabase.primaryWeapon.damage, new WeaponController.AmmoType(WeaponController.AmmoType.Default), effects, 0, 0, 0);
        float cd1 = unitDatabase.primaryWeapon.firingRate;
        float cd2 = unitDatabase.primaryWeapon.reloadingTime;
        // Time for a whole clip: clip 3, firing interval 2 and reload 8 give 2·2 + 8 = 12; a clip
        // of 1 gives just the reload time.
        float cd3 = (unitDatabase.primaryWeapon.clipSize - 1) * cd1 + cd2;

        float damage = GetDPS(species, primaryDamage, cd1, cd2, cd3, unitDatabase);

        // The launcher counts only when the unit has a secondary weapon and the
        // ATMLauncherInstalled key is present. Its damage is tripled before effects are applied
        // and divided by its firing interval, and the combined DPS is then scaled by 0.8.
        if (unitDatabase.hasSecondaryWeapon && GetSpecBool(IndependentSpecs.ATMLauncherInstalled, effects))
        {
            float secondaryDamage = GetModificatedDamage(unitDatabase.secondaryWeapon.damage * 3f, new WeaponController.AmmoType(WeaponController.AmmoType.Default), effects, 0, 0, 0);
            float ATMDamage = secondaryDamage / unitDatabase.secondaryWeapon.firingRate;
            damage = (damage + ATMDamage) * 0.8f;
        }

        float health = ModificateSpecFloat(DependentSpecs.Health, unitDatabase.health, effects);

        //Average damage remaining coefficient
        float aveDamageRemaining = ComputeAverageDamageRemaining(unitDatabase.aveDamageRemaining, upgrades,
            unitDatabase.defenceUpgradeDamRemFactors, unitDatabase.reactiveArmorUpgradeDamRemFactors);

        // Effective health: an average damage-remaining factor of 0.5 doubles it.
        var damCos = health / aveDamageRemaining;
        var baseDamagingEfficiencyIndexMultByGun = unitDatabase.baseCEIMult;
        float DEI = damCos * damage * baseDamagingEfficiencyIndexMultByGun;

        float maxSpeed = ModificateSpecFloat(DependentSpecs.MaxSpeed, unitDatabase.maxSpeed, effects);
        float turretRS = ModificateSpecFloat(DependentSpecs.TurretRotationSpeed, unitDatabase.turretRotationSpeed, effects);

        // A height of 2 gives 1, taller units get slightly less than 1 and units between 1 and 2
        // get more; heights of 1 or less do not give a finite positive factor.
        float heightCoefficient = Mathf.Pow(unitDatabase.height - 1, -0.1f);
        // A combined projection of 35 gives 1.0 and 70 gives 0.5; smaller projections raise the
        // factor above 1.
        float profileCoef = 1.5f - (unitDatabase.profileProjection + unitDatabase.frontProjection) / 70f;

        // Each mobility factor is 1 + x^0.9/100; for example, a maxSpeed of 60 gives about 1.40.
        return DEI * (1 + Mathf.Pow(maxSpeed, 0.9f) / 100f) * (1 + Mathf.Pow(turretRS, 0.9f) / 100f) * heightCoefficient * profileCoef / 1000;
    }

    /// <summary>
    /// Moves a ratio 30 % closer to 1: 2 gives 1.7, 0.5 gives 0.65 and 1 stays 1.
    /// </summary>
    private static float Reduce(float arg) 
    {
        return Mathf.Abs(arg - 1) * 0.7f * Mathf.Sign(arg - 1) + 1;
    }

    /// <summary>
    /// Log-scale index: 10·log of CEIg/6 in base 2.1544349193573, clamped to 0..255. CEIg 6 gives
    /// 0, and each multiplication of CEIg by that base adds 10, so about 12.93 gives 10. Values of
    /// CEIg below 6 clamp to 0.
    /// </summary>
    public static float GetCEIl(GameData.Vehicles.Species species, List<global::Tanktastic.Unit.Modification> upgrades, Dictionary<EffectType, float> effects)
    {
        float indexG = GetCEIg(species, upgrades, effects);
        float indexL = (float)System.Math.Log(indexG/6, 2.1544349193573) * 10;

        return Mathf.Clamp(indexL, 0, 255);
    }

    /// <summary>
    /// Turret hits add the turret bonus; hull hits blend the front and back bonuses by where the
    /// hit lies between the edges. The reactive armor bonus is added in both cases, and all bonuses
    /// are raw with negatives softened.
    /// </summary>
    public static float ComputeDefenceAtPoint(float triangleDefence, bool hitTurret, float hitPointLocalZ, float forwardEdge, float backEdge, Dictionary<EffectType, float> effects)
    {
        float reactiveArmorValue = GetEffectValue(EffectType.ReactiveArmor, effects, false);
        float additional;

        if (hitTurret)
            additional = GetEffectValue(EffectType.DefenceTurret, effects, false) + reactiveArmorValue;
        else
        {
            // The hit Z is divided by 0.6 before it is compared with the edges. With back -2,
            // forward 2 and Z 0.6 the result is (1 + 2)/4 = 0.75, giving 75 % of the front bonus
            // and 25 % of the back. A hit beyond the forward edge clamps to the full front bonus
            // and no back bonus.
            float forwardPartitioning = (hitPointLocalZ/0.6f - backEdge)/(forwardEdge - backEdge);

            float forwardEfficiency = forwardPartitioning;
            float backEfficiency = 1 - forwardPartitioning;

            additional = Mathf.Clamp01(forwardEfficiency) * GetEffectValue(EffectType.DefenceFront, effects, false)
                         + Mathf.Clamp01(backEfficiency) * GetEffectValue(EffectType.DefenceBack, effects, false)
                         + reactiveArmorValue;
        }

        return triangleDefence + additional;
    }

    /// <summary>
    /// Base plus the mean of the three location bonuses plus the full reactive bonus: front 30,
    /// back 0, turret 30 and reactive 5 add 20 + 5 to the base.
    /// </summary>
    public static float ComputeAverageDefence(float baseAveDefence, Dictionary<EffectType, float> effects)
    {
        float summValueOfThreeSpecs = GetEffectValue(EffectType.DefenceFront, effects, false)
                                      + GetEffectValue(EffectType.DefenceBack, effects, false)
                                      + GetEffectValue(EffectType.DefenceTurret, effects, false);

        return baseAveDefence + summValueOfThreeSpecs / 3f + GetEffectValue(EffectType.ReactiveArmor, effects, false);
    }
    
    /// <summary>
    /// Scales the unit's average damage-remaining factor by per-level factors for the installed
    /// Defence and ReactiveArmor upgrades. It falls back to the base value when no upgrade list is
    /// given, when neither upgrade is installed, when a needed factor list is missing or too short,
    /// or when the product is not positive. Example: base 0.5, Defence level 2 with factors [0.9,
    /// 0.8] and ReactiveArmor level 1 with [0.95] give 0.5·0.8·0.95 = 0.38.
    /// </summary>
    public static float ComputeAverageDamageRemaining(
        float baseDamRem, List<global::Tanktastic.Unit.Modification> upgrades, List<float> defenceUpgradeDamRemFactors, List<float> reactiveArmorUpgradeDamRemFactors
    ) {
        //HACK COORDINATOR & CEIs
        if (upgrades == null)
            return baseDamRem;

        //If upgrade of "d" is found, its level is taken, otherwise level isn't changed
        byte upgradeDefenceLevel = 0;
        // Only the first Defence entry counts; later duplicates are ignored.
        foreach (global::Tanktastic.Unit.Modification upgrade in upgrades)
            if (upgrade.type == UpgradeType.Defence)
            {
                upgradeDefenceLevel = upgrade.level;
                break;
            }
        //If upgrade of "ra" is found, its level is taken, otherwise level isn't changed
        byte upgradeReactiveArmorLevel = 0;
        // Likewise, only the first ReactiveArmor entry counts.
        foreach (global::Tanktastic.Unit.Modification upgrade in upgrades)
            if (upgrade.type == UpgradeType.ReactiveArmor)
            {
                upgradeReactiveArmorLevel = upgrade.level;
                break;
            }

        if ((upgradeDefenceLevel == 0 && upgradeReactiveArmorLevel == 0) //HACK COORDINATOR & CEIs
                || (upgradeDefenceLevel > 0 && (defenceUpgradeDamRemFactors == null || defenceUpgradeDamRemFactors.Count < upgradeDefenceLevel))
                || (upgradeReactiveArmorLevel > 0 && (reactiveArmorUpgradeDamRemFactors == null || reactiveArmorUpgradeDamRemFactors.Count < upgradeReactiveArmorLevel)))
            return baseDamRem;

        float aveDR = baseDamRem;
        // Factors are indexed by level - 1, so level 1 uses the first factor.
        if (upgradeDefenceLevel > 0)
            aveDR *= defenceUpgradeDamRemFactors[upgradeDefenceLevel-1];
        if (upgradeReactiveArmorLevel > 0)
            aveDR *= reactiveArmorUpgradeDamRemFactors[upgradeReactiveArmorLevel-1];

        // A zero or negative product falls back to the unmodified base.
        return aveDR > 0 ? aveDR : baseDamRem;
    }

    /// <summary>
    /// Computes 8·√2^((x - 10)/10): 10 gives 8, 30 gives 16 and 0 gives about 5.66.
    /// </summary>
    public static float GetOldIndex(float linIndex)
    {
        return (float)(8 * System.Math.Pow(System.Math.Sqrt(2), (linIndex - 10)/10));
    }

    /// <summary>
    /// pow(2.154435, CEIl/10)·6 recovers the CEIg that GetCEIl maps from, ignoring clamping. The
    /// result is sqrt(that·8027) divided by 1 + CEIl/200, so CEIl 0 gives about 219.5.
    /// </summary>
    public static float GetAveHP(float CEIl)
    {
        return Mathf.Sqrt(Mathf.Pow(2.154435f, CEIl/10)*6*8027)/(1+CEIl/200);
    }

    public static float GetAveDamage(float CEIl)
    {
        // Uses the same recovered CEIg divided by GetAveHP and scaled by 718/(1 + CEIl/200); CEIl
        // 0 gives about 19.6.
        return Mathf.Pow(2.154435f, CEIl/10)*6/GetAveHP(CEIl)*718/(1+CEIl/200);
    }

    #region For PvE

    /// <summary>
    /// Picks the first ammo name of the family unlocked by the effect, then shifts the enum value
    /// by a species-specific offset, so the result is whichever AmmoName has that number. The
    /// species groups do not overlap, so at most one offset applies: +4 for marder1, m42duster and
    /// bmpt except the launcher, +8 for every zsu23 result, and +12 for HE on m109, mstas and
    /// k9thunder.
    /// </summary>
    public static WeaponController.AmmoName GetAmmoNameByEffect(IndependentSpecs unlockEffect, GameData.Vehicles.Species species)
    {
        WeaponController.AmmoName result = WeaponController.AmmoName.Default;
        switch (unlockEffect)
        {
            case IndependentSpecs.APUnlocked:
                result = WeaponController.AmmoName.ShellAP01;
                break;
            case IndependentSpecs.APDSUnlocked:
                result = WeaponController.AmmoName.ShellAPDS01;
                break;
            case IndependentSpecs.HEUnlocked:
                result = WeaponController.AmmoName.ShellHE01;
                break;
            case IndependentSpecs.HEATUnlocked:
                result = WeaponController.AmmoName.ShellHEAT01;
                break;
            case IndependentSpecs.ATMUnlocked:
                result = WeaponController.AmmoName.GuidedMissileHEAT01;
                break;
            // The launcher maps to the same base missile as ATMUnlocked; it differs only in
            // skipping the +4 offset below.
            case IndependentSpecs.ATMLauncherInstalled:
                result = WeaponController.AmmoName.GuidedMissileHEAT01;
                break;
            case IndependentSpecs.RocketUnlocked:
                result = WeaponController.AmmoName.RocketHE01;
                break;
            default:
                // An unknown effect keeps Default, which the species offsets below can still
                // shift.
                Debug.LogError("Not implemented!");
                break;
        }

        if (species == GameData.Vehicles.Species.marder1 || species == GameData.Vehicles.Species.m42duster || species == GameData.Vehicles.Species.bmpt)
            if (unlockEffect != IndependentSpecs.ATMLauncherInstalled)
                result += 4;

        if (species == GameData.Vehicles.Species.zsu23)
            result += 8;

        if (species == GameData.Vehicles.Species.m109 || species == GameData.Vehicles.Species.mstas || species == GameData.Vehicles.Species.k9thunder)
            if (unlockEffect == IndependentSpecs.HEUnlocked)
                result += 12;

        return result;
    }

    /// <summary>
    /// Groups ammo names by family, so every numbered variant of a family gets the same AmmoType;
    /// unlisted names log an error and fall back to AP.
    /// </summary>
    public static WeaponController.AmmoType GetAmmoTypeByName(WeaponController.AmmoName ammoName)
    {
        switch (ammoName)
        {
            case WeaponController.AmmoName.ShellAP01:
            case WeaponController.AmmoName.ShellAP02:
            case WeaponController.AmmoName.ShellAP03:
                return new WeaponController.AmmoType(WeaponController.AmmoType.AP);
            case WeaponController.AmmoName.ShellAPDS01:
            case WeaponController.AmmoName.ShellAPDS02:
            case WeaponController.AmmoName.ShellAPDS03:
                return new WeaponController.AmmoType(WeaponController.AmmoType.APDS);
            case WeaponController.AmmoName.ShellHE01:
            case WeaponController.AmmoName.ShellHE02:
            case WeaponController.AmmoName.ShellHE03:
            case WeaponController.AmmoName.ShellHE04:
                return new WeaponController.AmmoType(WeaponController.AmmoType.HE);
            case WeaponController.AmmoName.ShellHEAT01:
            case WeaponController.AmmoName.ShellHEAT02:
                return new WeaponController.AmmoType(WeaponController.AmmoType.HEAT);
            case WeaponController.AmmoName.RocketHE01:
                return new WeaponController.AmmoType(WeaponController.AmmoType.Rocket);
            case WeaponController.AmmoName.GuidedMissileHEAT01:
                return new WeaponController.AmmoType(WeaponController.AmmoType.ATM);
            default:
                Debug.LogError("Not implemented!");
                return new WeaponController.AmmoType(WeaponController.AmmoType.AP);
        }
    }

    #endregion

    #region Enums

    /// <summary>
    /// Values are fixed explicitly and have gaps, so reordering members does not change them; the
    /// ammo upgrades start at 101.
    /// </summary>
    public enum UpgradeType : byte
    {
        Default = 0, // for defaults

        Defence = 1,
        ReactiveArmor = 4,
        SpacedArmor = 5,
        ActiveProtectionSystem = 6,

        ETU = 7,
        TurretEngine = 8,
        ChargingSystem = 9,

        ATMLauncher = 10,
        SmokeLauncher = 11,

        Gun = 13,
        Chassis = 14,
        Radar = 15,
        Radio = 16,
        CrewSafety = 17,
        NightVisionSight = 18,
        ThermalImagingSight = 19,

        AP = 101,
        APDS = 102,
        HE = 103,
        HEAT = 104,
        ATM = 105,
        SmokeGrenade = 106,
        Rocket = 107,
    }

    /// <summary>
    /// The ammo-specific effects are grouped in tens per family (110s AP, 120s APDS and so on),
    /// with the Unlocked flag first in each group.
    /// </summary>
    public enum EffectType : byte
    {
        Default = 0,
        DefenceFront = 1,
        DefenceBack = 2,
        DefenceTurret = 3,
        ReactiveArmor = 4,
        SpacedArmor = 5,
        ActiveProtectionSystemChance = 6,
        MaxSpeed = 7,
        TurretRotationSpeed = 8,
        FiringRate = 9,
        ATMLauncherInstalled = 10,
        ATMLauncherFiringRate = 11,
        SmokeLauncherInstalled = 12,
        SmokeLauncherFiringRate = 13,
        TransmissionFactor = 14,
        KineticArmorPiercing = 15,
        Accuracy = 16,
        RadarRadius = 17,
        RadioInstalled = 18,
        Health = 19,
        Damage = 20,
        Chassis = 21,

        NVSUnlocked = 22,
        TISUnlocked = 23,

        APUnlocked = 110,
        APArmorPiercing = 111,

        APDSUnlocked = 121,
        APDSArmorPiercing = 122,

        HEUnlocked = 131,
        HEArmorPiercing = 132,

        HEATUnlocked = 141,
        HEATArmorPiercing = 142,

        ATMUnlocked = 151,
        ATMMissileSpeed = 152,
        ATMArmorPiercing = 153,

        RocketUnlocked = 161,
        RocketArmorPiercing = 162,
    }

    /// <summary>
    /// Specs that have a base value and are changed by effects, through ModificateSpecFloat, or
    /// through ModificateSpecFloatArray for Gearbox.
    /// </summary>
    public enum DependentSpecs : int
    {
        Health = 0,
        MaxSpeed = 1,
        TurretRotationSpeed = 2,
        FiringRate = 3,
        Gearbox = 4,
        ATMLauncherFiringRate = 5,
        SmokeLauncherFiringRate = 6,
        ATMMissileSpeed = 7
    }

    /// <summary>
    /// Specs derived from effects alone, read through GetSpecFloat for numbers or GetSpecBool for
    /// presence flags.
    /// </summary>
    public enum IndependentSpecs : int
    {
        SpacedArmor = 0,
        ActiveProtectionSystemChance = 1,
        ATMLauncherInstalled = 2,
        SmokeLauncherInstalled = 3,
        KineticArmorPiercing = 4,
        RadioInstalled = 5,
        Chassis = 6,
        Accuracy = 7,
        RadarRadius = 8,
        NVSUnlocked = 9,
        TISUnlocked = 10,
        APUnlocked = 11,
        APDSUnlocked = 12,
        HEUnlocked = 13,
        HEATUnlocked = 14,
        ATMUnlocked = 15,
        RocketUnlocked = 16,
    }

    #endregion

    #region JSON

    /// <summary>
    /// Converts speciesUpgrades to and from JSON with the Jboy writer and reader. The layout is an
    /// object keyed by species name, where each species holds an object keyed by upgrade-type name
    /// whose value is an array of level objects.
    /// </summary>
    public static class JSON {
        /// <summary>
        /// Writes the shared asset's table; the second argument is not read. Species with no
        /// upgrades, Default upgrades and upgrades with no levels are left out, and all keys are
        /// enum names from ToString.
        /// </summary>
        public static void Serializer(JsonWriter writer, object dontUse)
        {
            writer.WriteObjectStart();
            foreach (var container in Instance.speciesUpgrades.Where(con => con.upgrades.Count != 0))
            {
                writer.WritePropertyName(container.species.ToString());
                writer.WriteObjectStart();
                foreach (var upgrade in container.upgrades.Where(upg => upg.upgradeType != UpgradeType.Default && upg.levels.Count != 0))
                {
                    writer.WritePropertyName(upgrade.upgradeType.ToString());
                    writer.WriteArrayStart();
                    foreach (var level in upgrade.levels)
                    {
                        writer.WriteObjectStart();

                        // Keep the order silver, gold, requirements, effects: Deserializer
                        // discards the property names and reads the values by position.
                        writer.WritePropertyName("silver");
                        writer.WriteNumber(level.priceSilver);

                        writer.WritePropertyName("gold");
                        writer.WriteNumber(level.priceGold);

                        writer.WritePropertyName("requirements");
                        writer.WriteObjectStart();
                        // Default-typed requirements and those of level 1 or below are left out,
                        // so they are absent after a round trip.
                        foreach (var requirement in level.requirements.Where(req => req.type != UpgradeType.Default && req.level > 1))
                        {
                            writer.WritePropertyName(requirement.type.ToString());
                            writer.WriteNumber(requirement.level);
                        }
                        writer.WriteObjectEnd();

                        writer.WritePropertyName("effects");
                        writer.WriteObjectStart();
                        // Zero-valued effects are dropped here, so a presence-only flag stored
                        // with value 0 does not survive a round trip, and GetSpecBool would then
                        // report false for it.
                        foreach (var effect in level.effects.Where(eff => eff.type != EffectType.Default && eff.value != 0))
                        {
                            writer.WritePropertyName(effect.type.ToString());
                            writer.WriteNumber(effect.value);
                        }
                        writer.WriteObjectEnd();

                        writer.WriteObjectEnd();
                    }
                    writer.WriteArrayEnd();
                }

                writer.WriteObjectEnd();
            }
            writer.WriteObjectEnd();
        }

        /// <summary>
        /// Rebuilds speciesUpgrades on the shared asset, first replacing the list with a new empty
        /// one. It returns null, so callers see the result only through the asset. Names are parsed
        /// with Enum.Parse, which throws ArgumentException on an unknown name.
        /// </summary>
        public static UpgradesInfo Deserializer(JsonReader reader)
        {
            Instance.speciesUpgrades = new List<SpeciesUpgradesContainer>();

            reader.ReadObjectStart();
            while (!reader.TryReadObjectEnd())
            {
                SpeciesUpgradesContainer currSpecUpgCont = new SpeciesUpgradesContainer();
                // Containers are added before their contents are read, so an exception part-way
                // through leaves partly filled entries in the list.
                Instance.speciesUpgrades.Add(currSpecUpgCont);
                currSpecUpgCont.species = GetEnumByString<GameData.Vehicles.Species>(reader.ReadPropertyName());

                currSpecUpgCont.upgrades = new List<Upgrade>();
                reader.ReadObjectStart();
                while (!reader.TryReadObjectEnd())
                {
                    Upgrade currUpg = new Upgrade();
                    currSpecUpgCont.upgrades.Add(currUpg);

                    currUpg.upgradeType = GetEnumByString<UpgradeType>(reader.ReadPropertyName());

                    currUpg.levels = new List<Level>();
                    reader.ReadArrayStart();
                    while (!reader.TryReadArrayEnd())
                    {
                        Level currLevel = new Level();
                        currUpg.levels.Add(currLevel);

                        reader.ReadObjectStart();

                        // The key is discarded; by position this value is the silver price.
                        reader.ReadPropertyName();
                        currLevel.priceSilver = (int)reader.ReadNumber();

                        reader.ReadPropertyName();
                        currLevel.priceGold = (int)reader.ReadNumber();

                        // Skips the "requirements" key by position.
                        reader.ReadPropertyName();

                        currLevel.requirements = new List<Requirement>();
                        reader.ReadObjectStart();
                        while (!reader.TryReadObjectEnd())
                        {
                            Requirement currReq = new Requirement();
                            currLevel.requirements.Add(currReq);
                            
                            currReq.type = GetEnumByString<UpgradeType>(reader.ReadPropertyName());
                            currReq.level = (int)reader.ReadNumber();
                        }

                        // Skips the "effects" key by position.
                        reader.ReadPropertyName();

                        currLevel.effects = new List<Effect>();
                        reader.ReadObjectStart();
                        while (!reader.TryReadObjectEnd())
                        {
                            Effect currEffect = new Effect();
                            currLevel.effects.Add(currEffect);

                            currEffect.type = GetEnumByString<EffectType>(reader.ReadPropertyName());
                            currEffect.value = (float)reader.ReadNumber();
                        }
                        // Closes the level object; the requirement and effect loops already
                        // consumed their own closing braces.
                        reader.ReadObjectEnd();
                    }
                }
            }

            return null;
        }

        private static T GetEnumByString<T>(string name)
        {
            // Enum.Parse here is case-sensitive and also accepts numeric strings.
            return (T) System.Enum.Parse(typeof (T), name);
        }
    }

    #endregion

    /// <summary>
    /// These operators compare plain reference identity, replacing UnityEngine.Object's own
    /// comparison wherever the left operand is typed UpgradesInfo and this overload is selected.
    /// </summary>
    public static bool operator ==(UpgradesInfo a, System.Object b)
    {
        return System.Object.ReferenceEquals(a, b);
    }

    public static bool operator !=(UpgradesInfo a, System.Object b)
    {
        return !(a == b);
    }
}
