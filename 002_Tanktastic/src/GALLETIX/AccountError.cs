// The game's own account error codes (missing from the first commit): why a login or registration failed.
namespace GALLETIX {
	public enum AccountError : byte {
		Unknown,
		Timeout,
		InvalidAccount,
		InvalidPassword,
		NameNotRegistered,
		NameAlreadyRegistered,
		Blocked
	}
}
