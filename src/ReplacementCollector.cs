/*
 * Collects source updates into one list that is returned for every update id, so all ids share it
 * and Count gives the total gathered.
 */
using System.Collections.Generic;
using APIUpdater.Framework.Core.Replacements;

namespace CSharpUpdater
{
	public class ReplacementCollector : UpdateCollectorBase<object>
	{
		private readonly IList<SourceUpdate> _replacements = new List<SourceUpdate>();

        public int Count { get { return _replacements.Count; } }

		protected override IList<SourceUpdate> UpdatesFor(object updateId)
		{
			return _replacements;
		}
	}
}
