// Money kinds: the currency a price is paid in.
public enum Currency : byte {
	Silver,
	Gold
}
