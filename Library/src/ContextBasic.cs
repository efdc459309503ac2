/*
 * Carries the security level, signature and reason for one database operation. TableBasic's logged
 * operations throw on any other context type and pass this one into each new log entry.
 */
using System.Runtime.CompilerServices;

namespace Library
{
/// <summary>
/// Provides basic context for database I/O operations.
/// </summary>
public class ContextBasic
{
	/// <summary>
	/// The current security level.
	/// </summary>
	public int the_security;

	/// <summary>
	/// The current i/o signature.
	/// </summary>
	public string the_signature;

	/// <summary>
	/// The current i/o reason.
	/// </summary>
	public string the_reason;

	/// <summary>
	/// Initializes a new instance of this class.
	/// </summary>
	public ContextBasic()
	{
		// The default context has security 0 and an empty signature and reason.
		the_security  = 0;
		the_signature = string.Empty;
		the_reason    = string.Empty;
	}

	/// <summary>
	/// Initializes a new instance of this class with the specified values.
	/// </summary>
	public ContextBasic(int the_security, string the_signature, string the_reason)
	{
		this.the_security  = the_security;
		this.the_signature = the_signature;
		this.the_reason    = the_reason;
	}
}

}
