/*
 * Orders population entries with the empire's major population affinity first, then by count.
 * IGuiPopulationComparer sorts IGuiPopulation lists such as the one EnumerateGuiPopulations
 * builds. IGuiPopulationRelatedComparer also places IGuiPopulation entries before other related
 * entries such as groups.
 */
using System.Collections.Generic;

	public class IGuiPopulationComparer : IComparer<IGuiPopulation>
	{
		protected Empire empire;
		protected bool ascending;

        public IGuiPopulationComparer(Empire empire, bool isAscending)
		{
			this.empire = empire;
			this.ascending = isAscending;
		}

		/// <summary>
		/// When not ascending, smaller counts sort first. Ascending negates the whole result,
		/// including the major-affinity rule, so the major affinity goes last and larger counts
		/// come first.
		/// </summary>
		public int Compare(IGuiPopulation x, IGuiPopulation y)
		{
			int delta = 0;
			if (x.AffinityName == this.empire.Faction.MajorPopulationAffinity.Affinity)
			{
				delta = -1;
			}
			else if (y.AffinityName == this.empire.Faction.MajorPopulationAffinity.Affinity)
			{
				delta = 1;
			}
			else
			{
				delta = x.GetCount().CompareTo(y.GetCount());
			}
			return this.ascending ? -delta : delta;
		}
	}
	public class IGuiPopulationRelatedComparer : IComparer<IGuiPopulationRelated>
    {
        private Empire empire;
        private bool ascending;

        public IGuiPopulationRelatedComparer(Empire empire, bool isAscending)
        {
            this.empire = empire;
            this.ascending = isAscending;
        }

        public int Compare(IGuiPopulationRelated x, IGuiPopulationRelated y)
        {
            var delta = 0;

            var guiPopulationLeft = x as IGuiPopulation;
            var guiPopulationRight = y as IGuiPopulation;

            if (guiPopulationLeft != null && guiPopulationRight != null)
            {
                if (guiPopulationLeft.AffinityName == this.empire.Faction.MajorPopulationAffinity.Affinity)
                {
                    delta = -1;
                } else if (guiPopulationRight.AffinityName == this.empire.Faction.MajorPopulationAffinity.Affinity)
                {
                    delta = 1;
                }
                else
                {
                    // -- count
                    delta = y.GetCount().CompareTo(x.GetCount());
                }
            }
            else if (guiPopulationLeft != null)
            {
                delta = -1;
            }
            else if (guiPopulationRight != null)
            {
                delta = 1;
            }
            else
            {
                // -- count
                delta = y.GetCount().CompareTo(x.GetCount());

            }

            if (this.ascending)
            {
                delta *= -1;
            }

            return delta;
        }
    }
