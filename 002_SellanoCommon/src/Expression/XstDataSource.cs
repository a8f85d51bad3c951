using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Sellano.Common.Expression
{
	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.3038")]
	[XmlType(Namespace="http://www.sellano.com/vDataSource")]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	public class XstDataSource
	{
		private string nameField;

		private int scopeField;

		private bool scopeFieldSpecified;

		private string locationField;

		private IXPathNavigable _xdoc = null;

		public static XstDataSource CreateImmediate(string name, IXPathNavigable xdoc)
		{
			var dataSource = new XstDataSource() { 
				name = name,
				location = "",
				_xdoc = xdoc
			};
			return dataSource;
		}

		/// <remarks/>
		[XmlAttribute]
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		/// <remarks/>
		[XmlAttribute]
		public int scope
		{
			get
			{
				return this.scopeField;
			}
			set
			{
				this.scopeField = value;
			}
		}


		/// <remarks/>
		[XmlIgnore]
		public bool scopeSpecified
		{
			get
			{
				return this.scopeFieldSpecified;
			}
			set
			{
				this.scopeFieldSpecified = value;
			}
		}

		/// <remarks/>
		[XmlAttribute]
		public string location
		{
			get
			{
				return this.locationField;
			}
			set
			{
				this.locationField = value;
			}
		}

		internal void Reset( int scopeAndLower )
		{
			if ( scope <= scopeAndLower )
			{
				_xdoc = null;
			}
		}
		
		public IXPathNavigable Get( IResolver resolver )
		{
			if ( _xdoc != null ) 
			{
				return _xdoc;
			}
			location = location.Trim();
			string locLower = location.ToLower();
			if ( locLower.StartsWith( "http" ) )
			{
				NetworkCredential nwcred = resolver.Credential;
				if ( nwcred == null )
				{
					return _xdoc = LoadDocument( location );
				}
				var httpUtil = new HttpUtil {Credentials = nwcred};
				using ( var ms = new MemoryStream( 4096 ) )
				{
					httpUtil.GetUrl( location, ms );
					ms.Seek( 0, SeekOrigin.Begin );
					return _xdoc = LoadDocument( ms );
				}
			}
			if ( locLower.StartsWith( "file://" ) )
			{
				return _xdoc = LoadDocument( location.Substring( 7 ) );
			}
			if ( location.StartsWith( "#{" ) && location.EndsWith( "}" ) )
			{
				XPathNodeIterator nodei = resolver.Eval( resolver, location.Substring( 2, location.Length - 3 ) );
				if ( nodei.Count == 0 )
				{
					throw new DataNotFoundException( "Data not found '" + location + "'" );
				}
				if ( nodei.Count > 1 )
				{
					throw new Exception( "Result not unique '" + location + "'" );
				}
				nodei.MoveNext();
				return _xdoc = nodei.Current;
			}
			String data = ExpressionUtil.Eval( resolver, location );
			return _xdoc= LoadDocument( new StringReader( data ) );
		}

		private static XmlReaderSettings CreateReaderSettings()
		{
			return new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
		}

		private static XPathDocument LoadDocument( string uri )
		{
			using ( var reader = XmlReader.Create( uri, CreateReaderSettings() ) )
			{
				return new XPathDocument( reader );
			}
		}

		private static XPathDocument LoadDocument( Stream stream )
		{
			using ( var reader = XmlReader.Create( stream, CreateReaderSettings() ) )
			{
				return new XPathDocument( reader );
			}
		}

		private static XPathDocument LoadDocument( TextReader textReader )
		{
			using ( var reader = XmlReader.Create( textReader, CreateReaderSettings() ) )
			{
				return new XPathDocument( reader );
			}
		}
	}
}
