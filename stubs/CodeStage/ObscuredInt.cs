// Stand-in for the anti-cheat ObscuredInt: an int kept in the clear, converting both ways with int.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		private int value;

		private ObscuredInt(int value) {
			this.value = value;
		}

		public static implicit operator ObscuredInt(int value) {
			return new ObscuredInt(value);
		}

		public static implicit operator int(ObscuredInt value) {
			return value.value;
		}

		public static ObscuredInt operator --(ObscuredInt input) {
			return new ObscuredInt(input.value - 1);
		}

		public override string ToString() {
			return value.ToString();
		}
	}
}
