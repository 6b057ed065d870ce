/*
 * Passes when every item in the CheckCenters bag lies between MinDistance and MaxDistance,
 * inclusive, from the evaluated item's galactic position. An absent or empty bag passes regardless
 * of the range, while an inverted range fails.
 */
using UnityEngine;
using System.Linq;
using Generator.Items;

namespace Generator.Conditions
{
    public class DistanceCondition : Condition
    {
        public Bag CheckCenters;

        protected override bool DoEvaluate(Item item)
        {
            if (null == CheckCenters || CheckCenters.Contents.Count <= 0)
            {
                return true;
            }
            
            if (MaxDistance < MinDistance)
            {
                return false;
            }

            var results = CheckCenters.Contents.All(i =>
            {
                float distance = Vector3.Distance(i.GalacticPosition, item.GalacticPosition);
                // With Min 2 and Max 5, a centre 5 away passes and one 6 away fails.
                return distance >= MinDistance && distance <= MaxDistance;
            });
            return results;
        }

        public bool debugDistance;

        public float MinDistance;

        public float MaxDistance;
    }
}
