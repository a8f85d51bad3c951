/*
 * Evaluates expressions of the form name, name:path or name:path??fallback against named XML data
 * sources held in an XstDataSourceDefinition. The path is a quoted XPath or the name of a stored
 * XPath, and is expanded through ExpressionUtil.Eval with the parent resolver before selecting.
 * Reset and Dispose drop cached documents by scope.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.XPath;
using NLog;

namespace Sellano.Common.Expression
{
	public class DataResolver : IDataResolver, IDisposable
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly XstDataSourceDefinition _definition;

		public DataResolver( XstDataSourceDefinition definition )
		{
			_definition = definition;
		}

		#region Resolver Members

		public void Reset( int scope )
		{
			if ( _definition.DataSource != null )
			{
				foreach ( XstDataSource ds in _definition.DataSource )
				{
					ds.Reset( scope );
				}
			}
		}

		public void AddImmediate(string name, IXPathNavigable xdoc)
		{
			var newDs = XstDataSource.CreateImmediate( name, xdoc );
			XstDataSource[] dataSources = _definition.DataSource;
			if ( dataSources == null )
			{
				dataSources = new[] { newDs };
			}
			else
			{
				// Existing sources stay first, and FindDataSource returns the first
				// case-insensitive match, so an immediate source added under an existing name is
				// shadowed by the older one.
				Array.Resize( ref dataSources, dataSources.Length + 1 );
				dataSources[dataSources.Length - 1] = newDs;
			}
			_definition.DataSource = dataSources;
		}

		public NetworkCredential Credential { get; set;  }

		public XPathNodeIterator Eval(IResolver parent, string expr)
		{
			var variableName = expr.Trim();
			string xpath = null;
			// Only a colon after the first character splits the expression; ":x" has s = 0 and is
			// looked up whole as a data source name.
			int s = expr.IndexOf( ':' );
			if ( s > 0 )
			{
				variableName = expr.Substring( 0, s ).Trim();
				xpath = expr.Substring( s + 1 ).Trim();
			}
			XstDataSource ds = _definition.FindDataSource( variableName );
			if ( ds == null )
			{
				throw new Exception( "DataSource definition '" + variableName + "' not found" );
			}
			if ( xpath == null )
			{
				return ds.Get( parent ).CreateNavigator().Select( "." );
			}
			string xpathIfEmpty = null;
			int i = xpath.IndexOf( "??" );
			if ( i > 0 )
			{
				xpathIfEmpty = xpath.Substring( i + 2 ).Trim();
				xpath = xpath.Substring( 0, i );
			}
			string xpathExpr = null;
			if ( xpath.StartsWith( "'" ) && xpath.EndsWith( "'" ) )
			{
				xpathExpr = xpath.Substring( 1, xpath.Length - 2 );
			}
			else
			{
				XstXPath path = _definition.FindPath( xpath );
				if ( path == null )
				{
					throw new Exception( "Path definition '" + xpath + "' not found" );
				}
				xpathExpr = path.path;
			}
			var xp = ExpressionUtil.Eval( parent, xpathExpr );
			if ( xp == null )
			{
				throw new VariableNotResolvedException( "Null xpath after evaluating '" + xpathExpr + "'" );
			}

			XPathNodeIterator ni;
			try
			{
				IXPathNavigable xdoc = ds.Get( parent );
				ni = xdoc.CreateNavigator().Select( xp.Trim() );
				// An empty match with a fallback skips this return and falls through to the
				// fallback below.
				if ( ni.Count > 0 || xpathIfEmpty == null )
				{
					return ni;
				}
			}
			catch ( DataNotFoundException e )
			{
				// Unable to resolve xpath, use xpathIfEmpty if defined
				Logger.Error(e);
				// DataNotFoundException from the data source is swallowed only when a fallback
				// exists.
				if ( xpathIfEmpty == null )
				{
					throw;
				}
			}

			if ( xpathIfEmpty.StartsWith( "'" ) && xpathIfEmpty.EndsWith( "'" ) )
			{
				var constNodeText = xpathIfEmpty.Substring( 1, xpathIfEmpty.Length - 2 ) ?? "";
				var constnodeValue = ExpressionUtil.Eval( parent, constNodeText );
 				// The quoted fallback is expanded, XML-escaped and wrapped in a one-element
 				// document so it returns as a single node holding that text.
 				var constDoc = new XPathDocument( new StringReader( "<t>" + System.Security.SecurityElement.Escape( constnodeValue ) + "</t>" ) );
				return constDoc.CreateNavigator().Select("/t");
			}
			return Eval( parent, xpathIfEmpty );
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Every data source has a scope of at most int.MaxValue, so all cached documents are
			// cleared.
			Reset( int.MaxValue );
		}

		#endregion
	}
}
