/*
 * Resolves a variable by asking each held macro resolver in list order and returning the first
 * non-null value, skipping any resolver that throws VariableNotResolvedException; null means none
 * resolved it.
 */
using System.Collections.Generic;

namespace Sellano.Common.Expression
{
	public class ChainedMacroResolver : IMacroResolver
	{
		private readonly List<IMacroResolver> _macroResolvers;

		public ChainedMacroResolver(params IMacroResolver[] resolvers)
		{
			_macroResolvers = new List<IMacroResolver>();
			Prepend(resolvers);
		}

		public void Prepend(params IMacroResolver[] resolvers)
		{
			if ( resolvers != null )
			{
				// Inserting at index 0 puts newly prepended resolvers ahead of older ones, so
				// Prepend(b) after constructing with a gives lookup order b, a.
				_macroResolvers.InsertRange( 0, resolvers );
			}
		}

		#region IMacroResolver Members

		public object Resolve(string variableName)
		{
			if (_macroResolvers != null)
			{
				foreach (IMacroResolver resolver in _macroResolvers)
				{
					try
					{
						object val = resolver.Resolve( variableName );
						if (val != null)
						{
							return val;
						}
					}
					catch (VariableNotResolvedException) {}
				}
			}
			return null;
		}

		#endregion
	}
}
