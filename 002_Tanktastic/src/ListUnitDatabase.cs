using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Загрузчик для базы юнитов
/// </summary>
public static class ListUnitDatabase {
	// Хеш-таблица, ключ - раса, значение - база юнитов
	private static Dictionary<GameData.Vehicles.Species, UnitDatabase> _unitDatabases = new Dictionary<GameData.Vehicles.Species, UnitDatabase>();
	
	/// <summary>
	/// Получить базу юнитов, если её еще нет, тогда она загружается
	/// </summary>
	/// <param name="species">раса</param>
	/// <returns></returns>
	public static UnitDatabase GetUnitDatabase (GameData.Vehicles.Species species) {
		// The first request for a species loads it and caches the result, even if the load
		// returned null, so a missing asset is never retried.
		if (_unitDatabases.ContainsKey(species)) {
			// база юнитов была загружена ранее - вернуть
			return _unitDatabases[species];
		} else {
			// грузим
			UnitDatabase data = (UnitDatabase)Resources.Load("UnitDatabase/"+species, typeof(UnitDatabase));
			_unitDatabases.Add(species, data);
			return data;
		}
	}
}
