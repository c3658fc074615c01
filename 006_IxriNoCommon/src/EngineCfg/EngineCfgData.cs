/*
 * Holds the top-level configuration sections. CreateSection records a section here only when it
 * has no parent, so child sections never appear in Sections. GetSection returns the first
 * top-level name match, or null.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.Common.EngineCfg
{
	public class EngineCfgData
	{
		private readonly List<EngineCfgSection> mSections;

		public IReadOnlyList<EngineCfgSection> Sections => mSections;

		public EngineCfgData()
		{
			mSections = new List<EngineCfgSection>();
		}

		public EngineCfgSection CreateSection(string name, EngineCfgSection parent = null)
		{
			var section = new EngineCfgSection(name, parent);
			if (parent == null)
			{
				mSections.Add(section);
			}
			return section;
		}

		public EngineCfgSection GetSection(string name)
		{
			return mSections.FirstOrDefault(s => s.Name.Equals(name));
		}
	}
}
