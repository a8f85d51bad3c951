/*
 * Contract for reading a configuration string by key, with a caller-supplied fallback.
 */
namespace Sellano.Common
{
	public interface IAppConfig
	{
		string GetConfig(string key, string defaultValue);
	}
}
