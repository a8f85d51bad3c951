/*
 * Contract that returns an untyped object value for a named variable.
 */
namespace Sellano.Common.Expression
{
	public interface IMacroResolver
	{
		object Resolve(string variableName);
	}
}
