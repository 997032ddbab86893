/*
 * Bundles the configuration, the NRefactory resolver and a new replacement collector into one
 * context, so every visitor built from it shares one resolver and one collector.
 */
using System.Diagnostics.CodeAnalysis;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;

namespace CSharpUpdater
{
	public class CSharpUpdateContext : APIUpdaterContext
	{
		public CSharpUpdateContext(CSharpAstResolver resolver, IConfigurationProvider configuration) : base(configuration)
		{
			Resolver = resolver;
			Collector = new ReplacementCollector();
		}

		internal CSharpAstResolver Resolver { get; private set; }

		public ReplacementCollector Collector { get; set; }
	}
}
