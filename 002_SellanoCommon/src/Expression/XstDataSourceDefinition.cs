using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Sellano.Common.Expression
{
	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.3038")]
	[XmlType(Namespace="http://www.sellano.com/vDataSource")]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlRoot("Definition", Namespace="http://www.sellano.com/vDataSource", IsNullable=false)]
	public class XstDataSourceDefinition
	{
		private XstDataSource[] dataSourceField;

		private XstXPath[] xPathField;

		internal XstDataSource FindDataSource(string name)
		{
			if (DataSource != null)
			{
				foreach (XstDataSource ds in DataSource)
				{ 
					if ( name.Equals(ds.name, StringComparison.InvariantCultureIgnoreCase) )
					{
						return ds;
					}
				}
			}
			return null;
		}

		internal XstXPath FindPath(string name)
		{
			if (XPath != null)
			{
				foreach (XstXPath dp in XPath)
				{ 
					if ( name.Equals(dp.name, StringComparison.InvariantCultureIgnoreCase) )
					{
						return dp;
					}
				}
			}
			return null;
		}

		/// <remarks/>
		[XmlElement("DataSource")]
		public XstDataSource[] DataSource
		{
			get
			{
				return this.dataSourceField;
			}
			set
			{
				this.dataSourceField = value;
			}
		}

		/// <remarks/>
		[XmlElement("XPath")]
		public XstXPath[] XPath
		{
			get
			{
				return this.xPathField;
			}
			set
			{
				this.xPathField = value;
			}
		}
	}
}
