// The game's own money kinds (missing from the first commit): the currency a price is paid in.
public enum Currency : byte {
	Silver,
	Gold
}
