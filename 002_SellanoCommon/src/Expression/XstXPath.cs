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
	public class XstXPath
	{
		private string nameField;

		private string pathField;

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
		public string path
		{
			get
			{
				return this.pathField;
			}
			set
			{
				this.pathField = value;
			}
		}
	}
}
