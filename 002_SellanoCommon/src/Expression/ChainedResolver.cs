/*
 * Delegates XPath evaluation, reset and credentials to one inner resolver while routing variable
 * lookup through a macro chain that places extra resolvers ahead of that resolver. Wrapping
 * another ChainedResolver takes its inner resolver and nests its whole macro chain as one element,
 * so the new macros are tried before the older chain.
 */
using System.Net;
using System.Xml.XPath;

namespace Sellano.Common.Expression
{
	public class ChainedResolver : IResolver, IMacroResolver, IDataResolver
	{
		private readonly IResolver _resolver;
		private readonly ChainedMacroResolver _chainedMacroResolver;

		public ChainedResolver(IResolver resolver, params IMacroResolver[] macroResolvers)
		{
			if (resolver is ChainedResolver)
			{
				var ch = (ChainedResolver) resolver;
				_resolver = ch._resolver;
				_chainedMacroResolver = new ChainedMacroResolver( ch._chainedMacroResolver );
			}
			else
			{
				_resolver = resolver;
				_chainedMacroResolver = new ChainedMacroResolver( resolver );
			}

			_chainedMacroResolver.Prepend( macroResolvers );
		}

		public XPathNodeIterator Eval(IResolver parent, string expr)
		{
			// A foreign parent is rewrapped with this macro chain ahead of it, so the inner
			// resolver sees this chain's macros before the parent's own lookup; a null parent or
			// this itself is passed on unwrapped.
			if ( parent != null && parent != this )
			{
				return _resolver.Eval( new ChainedResolver( parent, _chainedMacroResolver ), expr );
			}

			return _resolver.Eval( this, expr );
		}

		/// <summary>
		/// Resolve a variable by name.
		/// </summary>
		/// <returns>The resolved value, or null if no resolver could resolve the variable.</returns>
		public object Resolve(string variableName)
		{
			return _chainedMacroResolver.Resolve( variableName );
		}
		
		/// <summary>
		/// Resets resolver's state.
		/// </summary>
		public void Reset(int scope)
		{
			_resolver.Reset( scope );
		}

		public NetworkCredential Credential
		{
			get
			{
				if ( _resolver == null )
				{
					return null;
				}
				return _resolver.Credential;
			}
		}
	}
}
