namespace Sellano.Common.Expression
{
	/// <summary>
	/// A resolver that resolves macros and evaluates data source expressions
	/// </summary>
	public interface IResolver : IMacroResolver, IDataResolver
	{
	}
}
