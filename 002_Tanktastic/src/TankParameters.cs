/*
 * Shows six tank stats (health, armor, damage, speed, reload and turret rotation) as progress bars
 * with labels, and animates the bars when the compared stats change. InitializeProgressBars must
 * run first to bind the UI of the Research or Workshop screen. StartParameters fixes a reference
 * (basic) level for a unit. ShowUnitParameters and ShowUpgradeParameters fill _dEffects and
 * restart CoroutineChangeParameters, which steps each bar toward its new level over about 30
 * frames. SetTank commits the last targets as the new reference, and every bar value is the stat
 * as a fraction of its dMaxParameters entry.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GameData.Vehicles;

public class TankParameters : MonoBehaviour
{
	/// <summary>
	/// Each stat has a base slider and a Mid slider. Values at or below the basic level go on the
	/// base slider, and values above it go on the Mid slider, whose foreground sprite
	/// ChangeSliderValue turns green or red.
	/// </summary>
	private UISlider slrHealth;
	private UISlider slrDamage;
	private UISlider slrSpeed;
	private UISlider slrReloading;
	private UISlider slrTurretRotation;
	private UISlider slrArmor;

	private UISprite imgSlrHealthMid;
	private UISprite imgSlrDamageMid;
	private UISprite imgSlrSpeedMid;
	private UISprite imgSlrReloadingMid;
	private UISprite imgSlrTurretRotationMid;
	private UISprite imgSlrArmorMid;

	private UISlider slrHealthMid;
	private UISlider slrDamageMid;
	private UISlider slrSpeedMid;
	private UISlider slrReloadingMid;
	private UISlider slrTurretRotationMid;
	private UISlider slrArmorMid;
	
	/// <summary>
	/// Labels show the raw stat, not the fraction, using format "0.#", so 12.34 becomes "12.3" and
	/// 12.0 becomes "12".
	/// </summary>
	private UILabel lblHealth;
	private UILabel lblDamage;
	private UILabel lblSpeed;
	private UILabel lblReloading;
	private UILabel lblTurretRotation;
	private UILabel lblArmor;

	// начальные параметры для сравнения с модифицированными
	private float basicHealth;
	/// <summary>
	/// Like basicHealth, each basic value is a fraction rounded to three decimals; StartParameters
	/// sets it and SetTank replaces it.
	/// </summary>
	private float basicArmor;
	private float basicDamage;
	private float basicSpeed;
	private float basicReloading;
	private float basicTurretRotation;

	// зафиксированное состояние слайдера с предыдущими показателями
	private float lastHealth;
	/// <summary>
	/// Last values are rewritten with the animated position every frame, so a new animation
	/// measures its distance from where the bar is.
	/// </summary>
	private float lastArmor;
	private float lastDamage;
	private float lastSpeed;
	private float lastReloading;
	private float lastTurretRotation;

	// требуемое состояние слайдера с новыми показателями
	private float newHealth;
	/// <summary>
	/// Only CoroutineChangeParameters writes these targets, and SetTank copies them, so SetTank is
	/// meant to follow a Show call.
	/// </summary>
	private float newArmor;
	private float newDamage;
	private float newSpeed;
	private float newReloading;
	private float newTurretRotation;

	// максимальные базовые параметры из всех юнитов
	public Dictionary<string, float> dMaxParameters = new Dictionary<string, float>() 
	{
		{ "Health", 		1290f },
		{ "AverageDefence",	1150f },
		{ "MaxSpeed", 		  70f },
		{ "Damage", 			700f },
		{ "ReloadingTime", 		6f },
		{ "TurretRotationSpeed", 75f }
	};

	// яивляется ли процесс сравнения (изменения) параметров запущеным
	public bool isRunningParam = false;

	/// <summary>
	/// Read once at the start of CoroutineChangeParameters; null makes it use unmodified database
	/// stats.
	/// </summary>
	private Dictionary<UpgradesInfo.EffectType, float> _dEffects;

	public void InitializeProgressBarsResearch() 
	{
		InitializeProgressBars("Research");
	}

	public void InitializeProgressBarsWorkshop() 
	{
		InitializeProgressBars("Workshop");
	}

	/// <summary>
	/// Finds each object by a name built from the screen prefix, e.g. "Progress Bar -
	/// WorkshopHealthMid"; the reload stat uses "Recharge". GameObject.Find sees only active
	/// objects, so a hidden or renamed object makes GetComponent throw on null. All other methods
	/// dereference these fields, so this must run first.
	/// </summary>
	private void InitializeProgressBars(string name) 
	{
		slrHealth = GameObject.Find("Progress Bar - "+ name +"Health")
						.GetComponent<UISlider>();
		slrArmor = GameObject.Find("Progress Bar - "+ name +"Armor")
						.GetComponent<UISlider>();
		slrDamage = GameObject.Find("Progress Bar - "+ name +"Damage")
						.GetComponent<UISlider>();
		slrSpeed = GameObject.Find("Progress Bar - "+ name +"Speed")
						.GetComponent<UISlider>();
		slrReloading = GameObject.Find("Progress Bar - "+ name +"Recharge")
						.GetComponent<UISlider>();
		slrTurretRotation = GameObject.Find("Progress Bar - "+ name +"TurretRotation")
						.GetComponent<UISlider>();

		slrHealthMid = GameObject.Find("Progress Bar - "+ name +"HealthMid")
						.GetComponent<UISlider>();
		slrArmorMid = GameObject.Find("Progress Bar - "+ name +"ArmorMid")
						.GetComponent<UISlider>();
		slrDamageMid = GameObject.Find("Progress Bar - "+ name +"DamageMid")
						.GetComponent<UISlider>();
		slrSpeedMid = GameObject.Find("Progress Bar - "+ name +"SpeedMid")
						.GetComponent<UISlider>();
		slrReloadingMid = GameObject.Find("Progress Bar - "+ name +"RechargeMid")
						.GetComponent<UISlider>();
		slrTurretRotationMid = GameObject.Find("Progress Bar - "+ name +"TurretRotationMid")
						.GetComponent<UISlider>();

		// ChangeSliderValue sets spriteName on these sprites, so each Mid foreground must be a
		// UISprite, since the as cast otherwise gives null.
		imgSlrHealthMid = slrHealthMid.foregroundWidget as UISprite;
		imgSlrDamageMid = slrDamageMid.foregroundWidget as UISprite;
		imgSlrSpeedMid 	= slrSpeedMid.foregroundWidget as UISprite;
		imgSlrReloadingMid = slrReloadingMid.foregroundWidget as UISprite;
		imgSlrTurretRotationMid = slrTurretRotationMid.foregroundWidget as UISprite;
		imgSlrArmorMid = slrArmorMid.foregroundWidget as UISprite;

		lblHealth = GameObject.Find("Label - "+ name +"Health")
						.GetComponent<UILabel>();
		lblArmor = GameObject.Find("Label - "+ name +"Armor")
						.GetComponent<UILabel>();
		lblDamage = GameObject.Find("Label - "+ name +"Damage")
						.GetComponent<UILabel>();
		lblSpeed = GameObject.Find("Label - "+ name +"Speed")
						.GetComponent<UILabel>();
		lblReloading = GameObject.Find("Label - "+ name +"Recharge")
						.GetComponent<UILabel>();
		lblTurretRotation = GameObject.Find("Label - "+ name +"TurretRotation")
						.GetComponent<UILabel>();
	}

	/// <summary>
	/// Sets the display for a unit with its installed modifications, without animation. The
	/// fractions become both basic and last, and both sliders of a pair get the same value, so no
	/// gain or loss shows.
	/// </summary>
	public void StartParameters(Tanktastic.Unit unit) 
	{
		if (isRunningParam) StopCoroutine("CoroutineChangeParameters");

		_dEffects = UpgradesInfo.GetEffectsSummary(unit.species, unit.installedModifications);

		UnitDatabase unitDatabase 	= ListUnitDatabase.GetUnitDatabase(unit.species);

		// Damage is taken for AP ammo with the last three arguments zero, the same call the
		// coroutine makes, so both compare alike.
		float health 		= UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.Health, unitDatabase.health, _dEffects);
		float armor 		= UpgradesInfo.ComputeAverageDefence(unitDatabase.aveDefence, _dEffects);
		float damage 		= UpgradesInfo.GetModificatedDamage(
							unitDatabase.primaryWeapon.damage, new WeaponController.AmmoType(WeaponController.AmmoType.AP), _dEffects, 0, 0, 0);
		float speed 		= UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.MaxSpeed, unitDatabase.maxSpeed, _dEffects);
		float recharge 		= UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.FiringRate, unitDatabase.primaryWeapon.firingRate, _dEffects);
		float turretRotation= UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.TurretRotationSpeed, unitDatabase.turretRotationSpeed, _dEffects);

		// These two species get a fixed reload whatever their modifications.
		// CoroutineChangeParameters repeats these overrides, and the two must agree for the
		// compared values to match.
		if (unit.species.Equals(Species.raketen2)) recharge = 6f;
		if (unit.species.Equals(Species.fv102)) recharge = 3f;

		// вычисляем процентное отношение от максимального значения
		// health
		basicHealth	  		= (float)System.Math.Round((Mathf.Clamp(health, 1f, dMaxParameters["Health"])) / dMaxParameters["Health"], 3);
		// armor
		basicArmor	  		= (float)System.Math.Round(Mathf.Clamp(Mathf.Pow(armor, 0.7f), 1f, Mathf.Pow(dMaxParameters["AverageDefence"], 0.7f)) / System.Math.Pow(dMaxParameters["AverageDefence"], 0.7f), 3);
		// damage
		basicDamage	  		= (float)System.Math.Round((Mathf.Clamp(damage, 1f, dMaxParameters["Damage"])) / dMaxParameters["Damage"], 3);
		// speed
		basicSpeed 	  		= (float)System.Math.Round((Mathf.Clamp(speed, 1f, dMaxParameters["MaxSpeed"])) / dMaxParameters["MaxSpeed"], 3);
		// reloading 
		basicReloading		= (float)System.Math.Round((1.01f - Mathf.Clamp(recharge, 0.1f, dMaxParameters["ReloadingTime"]) / dMaxParameters["ReloadingTime"]), 3);
		// turret rotation
		basicTurretRotation = (float)System.Math.Round((Mathf.Clamp(turretRotation, 1f, dMaxParameters["TurretRotationSpeed"])) / dMaxParameters["TurretRotationSpeed"], 3);

		// Each fraction above is clamped, then divided by its maximum: health 645 gives 645/1290 =
		// 0.5. Armor is first raised to the power 0.7, which lifts low values: 143.75 is 1/8 of
		// 1150 but gives (1/8)^0.7 ≈ 0.233. Reload is inverted so faster is fuller: 3 gives 1.01 −
		// 3/6 = 0.51, 6 gives 0.01, and values below 0.1 count as 0.1.
		lastHealth = basicHealth;
		lastArmor = basicArmor;
		lastDamage = basicDamage;
		lastSpeed = basicSpeed;
		lastReloading = basicReloading;
		lastTurretRotation = basicTurretRotation;

		slrHealth.value = basicHealth;
		slrArmor.value = basicArmor;
		slrDamage.value = basicDamage;
		slrSpeed.value = basicSpeed;
		slrReloading.value = basicReloading;
		slrTurretRotation.value = basicTurretRotation;

		slrHealthMid.value = basicHealth;
		slrArmorMid.value = basicArmor;
		slrDamageMid.value = basicDamage;
		slrSpeedMid.value = basicSpeed;
		slrReloadingMid.value = basicReloading;
		slrTurretRotationMid.value = basicTurretRotation;

		lblHealth.text = health.ToString("0.#");
		lblArmor.text = armor.ToString("0.#");
		lblDamage.text = damage.ToString("0.#");
		lblSpeed.text = speed.ToString("0.#");
		lblReloading.text = recharge.ToString("0.#");
		lblTurretRotation.text = turretRotation.ToString("0.#");
	}

	/// <summary>
	/// With modifiedParameters true and the species owned, the bars compare against that unit's
	/// modifications; otherwise _dEffects is null and the bare database values are used.
	/// </summary>
	public void ShowUnitParameters(Species species, bool modifiedParameters) 
	{
		// делаем остановку процесса добавления параметров
		if (isRunningParam) StopCoroutine("CoroutineChangeParameters");

		// Find returns the first owned unit of the species, so only that unit's modifications
		// count.
		_dEffects = InventoryManager.units.Any(e => e.species == species) && modifiedParameters?
						UpgradesInfo.GetEffectsSummary(
							species,
							InventoryManager.units.Find(e => e.species == species).installedModifications
						)
						: null;

		// запускаем новый процесс добавления
		StartCoroutine("CoroutineChangeParameters", species);
	}

	/// <summary>
	/// Previews the current unit's stats with upgradeType raised one level, animating from the
	/// bars' present position.
	/// </summary>
	public void ShowUpgradeParameters(UpgradesInfo.UpgradeType upgradeType) 
	{
		// делаем остановку процесса добавления параметров
		if (isRunningParam) StopCoroutine("CoroutineChangeParameters");

		// некий буфер, нужен для того, чтобы на
		// начальный показатель не оказывал влияния текущий уровень
		List<Tanktastic.Unit.Modification> installedModifications = new List<Tanktastic.Unit.Modification>();
		// Every modification is rebuilt with new, so raising a level below changes only this list,
		// not the entries of InventoryManager.currentUnit.
		foreach (Tanktastic.Unit.Modification modif in InventoryManager.currentUnit.installedModifications) 
		{
			installedModifications.Add(new Tanktastic.Unit.Modification(modif.type, modif.level));
		}

		// берем текущий апгрейд находим у него первого потомка
		Tanktastic.Unit.Modification sourceModif = installedModifications.FirstOrDefault(upgrade => upgrade.type == upgradeType);
		// An uninstalled upgrade is previewed at level 1, and an installed one at its level plus
		// one, so level 2 previews level 3.
		if (sourceModif == null) installedModifications.Add(new Tanktastic.Unit.Modification() {
			type = upgradeType,
			level = 1
		});
		else ++sourceModif.level;

		// получаем параметры апгрейда
		_dEffects = UpgradesInfo.GetEffectsSummary(
						InventoryManager.currentUnit.species,
						installedModifications
					);

		// запускаем новый процесс добавления
		StartCoroutine("CoroutineChangeParameters", InventoryManager.currentUnit.species);
	}

	/// <summary>
	/// Метод занимается анимацией вычисляения присоевднения
	/// значения  и изменения слайдера
	/// </summary>
	private IEnumerator CoroutineChangeParameters(Species tank) 
	{
		// Lets Show methods and SetTank know a run must be stopped; it is set back to false when
		// the animation reaches its end.
		isRunningParam = true;
		// Number of steps per bar, and each step waits one frame.
		float frameCount = 30;

		UnitDatabase unitDatabase 	= ListUnitDatabase.GetUnitDatabase(tank);

		// если параметры модификации не пришли,
		// то проводим пустую операцию
		float modHealth 	= unitDatabase.health;
		float modArmor 		= unitDatabase.aveDefence;
		float modDamage 	= unitDatabase.primaryWeapon.damage;
		float modSpeed 		= unitDatabase.maxSpeed;
		float modReloading 	= unitDatabase.primaryWeapon.firingRate;
		float modTurretRotation = unitDatabase.turretRotationSpeed;

		if (_dEffects != null) 
		{
			modHealth 		= UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.Health, unitDatabase.health, _dEffects);
			modArmor 		= UpgradesInfo.ComputeAverageDefence(unitDatabase.aveDefence, _dEffects);
			modDamage 		= UpgradesInfo.GetModificatedDamage(unitDatabase.primaryWeapon.damage, new WeaponController.AmmoType(WeaponController.AmmoType.AP), _dEffects, 0, 0, 0);
			modSpeed 		= UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.MaxSpeed, unitDatabase.maxSpeed, _dEffects);
			modReloading 	= UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.FiringRate, unitDatabase.primaryWeapon.firingRate, _dEffects);
			modTurretRotation = UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.TurretRotationSpeed, unitDatabase.turretRotationSpeed, _dEffects);
		}

		if (tank.Equals(Species.raketen2)) modReloading = 6f;
		if (tank.Equals(Species.fv102)) modReloading = 3f;

		// вычисляем процентное отношение от максимального значения
		// health
		newHealth			= (float)System.Math.Round((Mathf.Clamp(modHealth, 1f, dMaxParameters["Health"])) / dMaxParameters["Health"], 3);
		// armor
		newArmor 			= (float)System.Math.Round(Mathf.Clamp(Mathf.Pow(modArmor, 0.7f), 1f, Mathf.Pow(dMaxParameters["AverageDefence"], 0.7f)) / System.Math.Pow(dMaxParameters["AverageDefence"], 0.7f), 3);
		// damage
		newDamage	 		= (float)System.Math.Round((Mathf.Clamp(modDamage, 1f, dMaxParameters["Damage"])) / dMaxParameters["Damage"], 3);
		// speed
		newSpeed 	 		= (float)System.Math.Round((Mathf.Clamp(modSpeed, 1f, dMaxParameters["MaxSpeed"])) / dMaxParameters["MaxSpeed"], 3);
		// reloading
		newReloading 		= (float)System.Math.Round((1.01f - Mathf.Clamp(modReloading, 0.1f, dMaxParameters["ReloadingTime"]) / dMaxParameters["ReloadingTime"]), 3);
		// turret rotation
		newTurretRotation 	= (float)System.Math.Round((Mathf.Clamp(modTurretRotation, 1f, dMaxParameters["TurretRotationSpeed"])) / dMaxParameters["TurretRotationSpeed"], 3);

		// вычисляем кол-во новых значений на кадр
		float speed_Health 	= (newHealth - lastHealth) / frameCount;
		// Each step, like speed_Health, is the distance divided by frameCount and may be negative:
		// going from 0.5 to 0.8 gives 0.3/30 = 0.01 per frame.
		float speed_Armor 	= (newArmor - lastArmor) / frameCount;
		float speed_Damage 	= (newDamage - lastDamage) / frameCount;
		float speed_Speed 	= (newSpeed - lastSpeed) / frameCount;
		float speed_Reloading	= (newReloading - lastReloading) / frameCount;
		float speed_TurretRotation = (newTurretRotation - lastTurretRotation) / frameCount;

		// добавляем текстовые данные
		lblHealth.text 			= modHealth.ToString("0.#");
		// Labels jump straight to the target raw values; only the bars animate.
		lblArmor.text 			= modArmor.ToString("0.#");
		lblDamage.text 			= modDamage.ToString("0.#");
		lblSpeed.text 			= modSpeed.ToString("0.#");
		lblReloading.text 		= modReloading.ToString("0.#");
		lblTurretRotation.text 	= modTurretRotation.ToString("0.#");

		// в какую сторону двигается слайдер
		bool fHealth 	    = lastHealth < newHealth;
		// Direction flags tell ChangeSliderValue which side the target is on. Equal values give
		// false and a zero step, so that bar reports done on its first call.
		bool fArmor 	    = lastArmor < newArmor;
		bool fDamage 	    = lastDamage < newDamage;
		bool fSpeed 	    = lastSpeed < newSpeed;
		bool fReloading     = lastReloading < newReloading;
		bool fTurretRotation = lastTurretRotation < newTurretRotation;

		// проверка изменения слайдера
		bool healthDone         = false;
		bool armorDone 		 = false;
		bool damageDone     = false;
		bool speedDone		= false;
		bool reloadingDone     = false;
		bool turretrotationDone = false;

		// текущие состояния слайдеров
		float curHealth 	= lastHealth;
		float curArmor 		= lastArmor;
		float curDamage 	= lastDamage;
		float curSpeed	 	= lastSpeed;
		float curReloading 	= lastReloading;
		float curTurretRotation = lastTurretRotation;

		// setParameters
		lastHealth = newHealth;
		lastArmor = newArmor;
		lastDamage = newDamage;
		lastSpeed = newSpeed;
		lastReloading = newReloading;
		lastTurretRotation = newTurretRotation;

		// Each pass advances every unfinished bar by one step, then yields a frame. Short and long
		// distances finish together, because each step is a thirtieth of its own distance.
		while (!healthDone || !armorDone || !damageDone || !speedDone || !reloadingDone || !turretrotationDone) 
		{
			if (!healthDone)
				healthDone = ChangeSliderValue(fHealth, ref curHealth, newHealth, basicHealth, speed_Health, slrHealth, slrHealthMid, imgSlrHealthMid);
			if (!armorDone) 
				armorDone = ChangeSliderValue(fArmor, ref curArmor, newArmor, basicArmor, speed_Armor, slrArmor, slrArmorMid, imgSlrArmorMid);
			if (!damageDone)
				damageDone = ChangeSliderValue(fDamage, ref curDamage, newDamage, basicDamage, speed_Damage, slrDamage, slrDamageMid, imgSlrDamageMid);
			if (!speedDone)
				speedDone = ChangeSliderValue(fSpeed, ref curSpeed, newSpeed, basicSpeed, speed_Speed, slrSpeed, slrSpeedMid, imgSlrSpeedMid);
			if (!reloadingDone)
				reloadingDone = ChangeSliderValue(fReloading, ref curReloading, newReloading, basicReloading, speed_Reloading, slrReloading, slrReloadingMid, imgSlrReloadingMid);
			if (!turretrotationDone)
				turretrotationDone = ChangeSliderValue(fTurretRotation, ref curTurretRotation, newTurretRotation, basicTurretRotation, speed_TurretRotation, slrTurretRotation, slrTurretRotationMid, imgSlrTurretRotationMid);

			// Storing the reached positions, rounded like the targets, lets a run stopped part-way
			// by a new Show call continue from the screen state.
			lastHealth = (float)System.Math.Round(curHealth, 3); 
			lastArmor = (float)System.Math.Round(curArmor, 3);
			lastDamage = (float)System.Math.Round(curDamage, 3);
			lastSpeed = (float)System.Math.Round(curSpeed, 3);
			lastReloading = (float)System.Math.Round(curReloading, 3);
			lastTurretRotation = (float)System.Math.Round(curTurretRotation, 3);
			yield return null;
		}

		// установка конечного значения слайдера
		SetFinalSliderValue(newHealth, basicHealth, slrHealth, slrHealthMid);
		SetFinalSliderValue(newArmor, basicArmor, slrArmor, slrArmorMid);
		SetFinalSliderValue(newDamage, basicDamage, slrDamage, slrDamageMid);
		SetFinalSliderValue(newSpeed, basicSpeed, slrSpeed, slrSpeedMid);
		SetFinalSliderValue(newReloading, basicReloading, slrReloading, slrReloadingMid);
		SetFinalSliderValue(newTurretRotation, basicTurretRotation, slrTurretRotation, slrTurretRotationMid);

		isRunningParam = false;
	}

	/// <summary>
	/// Метод сдвигает значение слайдера на один шаг
	/// </summary>
	private bool ChangeSliderValue(bool fDirect, ref float curValue, float newValue, float basicValue,
		float speed, UISlider slider, UISlider sliderMid, UISprite imgSliderMid)
	{
		// Moves curValue one step toward newValue and returns false. Once curValue has reached or
		// passed the target in the given direction, it returns true without change. Example: going
		// up from 0.795 toward 0.8 with step 0.01 gives 0.805 and false, and the next call returns
		// true.
		if ((fDirect && curValue < newValue) || (!fDirect && curValue > newValue)) 
		{
			curValue = curValue + speed;
			
			// если текущее значение выше базового
			// значит выводим его в доп. слайдере
			if (curValue > basicValue) 
			{
				sliderMid.value = curValue;
				// Above basic, the Mid slider carries the value and is coloured green as a gain.
				imgSliderMid.spriteName = "progressbar_foreground_green";
			}
			// значит выводим его в базовомо
			else 
			{
				slider.value = curValue;
				// At or below basic, including exactly equal, the base slider carries the value
				// while the Mid slider keeps its last value with a red foreground.
				imgSliderMid.spriteName = "progressbar_foreground_red";
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sets only the slider that carries values on that side of basic, and the other keeps its
	/// current value; only at exactly basic are both set.
	/// </summary>
	private void SetFinalSliderValue(float newValue, float basicValue, UISlider slider, UISlider sliderMid) 
	{
		// если имеем значение выше базового
		if (newValue > basicValue) sliderMid.value = newValue;
		// если ниже базового
		else if (newValue < basicValue) slider.value = newValue;
		// если равны базовому
		else 
		{
			slider.value = newValue;
			sliderMid.value = newValue;
		}
	}

	/// <summary>
	/// Метод фиксирует новые показатели как базовые
	/// </summary>
	public void SetTank() 
	{
		// Later comparisons measure gains and losses from the committed targets, and each pair
		// ends with both sliders equal, so no difference is shown.
		if (isRunningParam) 
		{
			StopCoroutine("CoroutineChangeParameters");
		}

		// базовые параметры
		basicHealth 		= newHealth;
		basicArmor 			= newArmor;
		basicDamage 		= newDamage;
		basicSpeed 			= newSpeed;
		basicReloading 		= newReloading;
		basicTurretRotation = newTurretRotation;

		// последние изменения в слайдере
		lastHealth = newHealth;
		lastArmor = newArmor;
		lastDamage = newDamage;
		lastSpeed = newSpeed;
		lastReloading = newReloading;
		lastTurretRotation = newTurretRotation;

		// устанавливаем слайдерам новые значения
		slrHealthMid.value = newHealth;
		slrHealth.value = newHealth;
		slrArmorMid.value = newArmor;
		slrArmor.value = newArmor;
		slrDamageMid.value = newDamage;
		slrDamage.value = newDamage;
		slrSpeedMid.value = newSpeed;
		slrSpeed.value = newSpeed;
		slrReloadingMid.value = newReloading;
		slrReloading.value = newReloading;
		slrTurretRotationMid.value = newTurretRotation;
		slrTurretRotation.value = newTurretRotation;
	}
}
