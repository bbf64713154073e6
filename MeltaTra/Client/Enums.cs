/*
 * Outcome codes that WorkspaceTxn returns for file and folder operations, plus encoding kinds.
 */
namespace MeltaTra.Client
{
	public enum TWSTxnResult
	{
		Success,
		Failure,
		AlreadyCheckedOut,
		CheckedOutExclusive,
		NotControlled,
		UnderReview
	}

	public enum TEncoding
	{
		encUTF8,
		encUTF16,
		encUTF32,
		encSystem,
		encBinary,
		encISO8859_1,

		encUnknown
	}
}
