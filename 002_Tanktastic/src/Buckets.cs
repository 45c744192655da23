using System.Collections.Generic;
using Tanktastic;
using static GameData.Vehicles;
using static GameData;

/// Holds the database buckets and version data.
public class Buckets {
	/// Represents the current database version.
	public const uint CurrentDbVersion = 1;

	#region Inventory
	/// <summary>
	/// A player's unit list, stored under the TABLE name.
	/// </summary>
	public class Inventory {
		public int currentUnitIndex = default(int);
		public int unitsCount = default(int);
        public static readonly string TABLE = "Inventory";
		public class DatabaseUnit {
			public GameData.Vehicles.Species species;
			public List<byte> camouflages;
			public byte currentCamouflage;
			public Dictionary<UpgradesInfo.UpgradeType, byte> upgrades;

			/// <summary>
			/// Initializes a new instance of the <see cref="Buckets.Inventory.DatabaseUnit"/> class.
			/// </summary>
			/// <param name="species">Species.</param>
			public DatabaseUnit(GameData.Vehicles.Species species) {
				this.species = species;
				this.currentCamouflage = 0;
				// A new unit owns camouflage 0 and has it selected, so currentCamouflage is always
				// one of camouflages at start; it begins with no upgrades.
				this.camouflages = new List<byte>{ 0 };

				this.upgrades = new Dictionary<UpgradesInfo.UpgradeType, byte>();
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="Buckets.Inventory.DatabaseUnit"/> class.
			/// </summary>
			public DatabaseUnit(string obj) {

			}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Buckets.Inventory"/> class.
		/// </summary>
		public Inventory () {
			
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Buckets.Inventory"/> class.
		/// </summary>
		public Inventory (Species defaultSpecies) {
		}
		/// <summary>
		/// Gets the unit at a given index
		/// </summary>
		/// <returns>The unit.</returns>
		/// <param name="position">Position.</param>
		public DatabaseUnit GetUnit(int position) {
			return null;
		}

		/// <summary>
		/// Gets the current unit.
		/// </summary>
		/// <returns>The current unit.</returns>
		public DatabaseUnit GetCurrentUnit() {
			// Valid only while currentUnitIndex points at an existing unit.
			return this.GetUnit (this.currentUnitIndex);
		}

		/// <summary>
		/// Determines if a given species is in the list
		/// </summary>
		/// <returns><c>true</c>, if unit was containsed, <c>false</c> otherwise.</returns>
		public bool ContainsUnit(Species species) {
			return false;
		}

		/// <summary>
		/// Adds a unit to the list
		/// </summary>
		/// <param name="unit">Unit.</param>
		public void AddUnit(DatabaseUnit unit) {
		}

		/// <summary>
		/// Removes the unit at a specified position
		/// </summary>
		/// <param name="position">Position.</param>
		public void RemoveUnit(int position) {
		}

		/// <summary>
		/// Removes the unit with the specified species
		/// </summary>
		/// <param name="species">Species.</param>
		public void RemoveUnit(Species species) {
			int index = this.IndexOfUnit (species);
			// Removes only when IndexOfUnit gives a non-negative index.
			if (index >= 0) {
				this.RemoveUnit (index);
			}
		}

		/// <summary>
		/// Sets the unit at the specified index with a different unit (rarely used)
		/// </summary>
		/// <param name="position">Position.</param>
		/// <param name="unit">Unit.</param>
		public void SetUnit(int position, DatabaseUnit unit) {
		}

		/// <summary>
		/// Gets the index of a given unit
		/// </summary>
		/// <returns>The index of unit.</returns>
		/// <param name="species">Species.</param>
		public int IndexOfUnit(Species species) {
			int index = 0;
			return index;
		} 
	}
	#endregion
}
