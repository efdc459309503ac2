namespace DataNetUtil
{
	// How a payment was made (the Method field of a payment).
	public enum PaymentMethod
	{
		Cash = 0,
		Check = 1,
		Deposit = 2,
		Card = 3,
		Sum = 4
	}

	// Where a payment stands with the bank (the ClearedState field); a bounced payment is not counted.
	public enum PaymentCleared
	{
		None = 0,
		Future = 1,
		Cleared = 2,
		Bounced = 3
	}

	// How an account keeps its balance.
	public enum AccountType
	{
		Pennies = 0,
		Decimal = 1
	}

	// Whether a statement sum takes the accounts of other types too (Include) or leaves them out (Exclude).
	public enum ListAggregate
	{
		Include = 0,
		Exclude = 1
	}
}
