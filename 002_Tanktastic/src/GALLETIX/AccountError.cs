// Account error codes: why a login or registration failed.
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
