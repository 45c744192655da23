/*
 * Checks two lookups of GameData.Vehicles: species by name, which has no "Default" key, and
 * GameRegion.GetFreeUnit, where a country code can override its region's free unit.
 */
using static GameData.Vehicles;
using Xunit;

public class RulesTests
{
	[Fact]
	public void SpeciesLookupByNameSkipsDefault() {
		Assert.Equal(Species.m26pershing, SpeciesConformity["m26pershing"]);
		Assert.False(SpeciesConformity.ContainsKey("Default"));
	}

	[Fact]
	public void FreeUnitFollowsRegionThenCountryOverride() {
		Assert.Equal(Species.is3, GameRegion.GetFreeUnit("RU"));
		Assert.Equal(Species.type59, GameRegion.GetFreeUnit("CN"));
		Assert.Equal(Species.m26pershing, GameRegion.GetFreeUnit("JP"));
		Assert.Equal(Species.kpz3485m, GameRegion.GetFreeUnit("PL"));
		Assert.Equal(Species.centurion, GameRegion.GetFreeUnit("GB"));
	}
}
