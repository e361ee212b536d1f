using System;
using System.Collections.Generic;
using Lanratra.Analytics.Contract.Enums;

namespace Lanratra.Analytics.Contract.DataClasses
{
    public class Rule
    {
        public RuleType Type { get; set; }

        public string Name { get; set; } = "";


        public string Description { get; set; } = "";

        /// <summary>
        /// Minus one until SetLanratraRuleId gives the rule a system id.
        /// </summary>
        public long Id { get; set; } = -1;

        /// <summary>
        /// Used as the match key by Channel.SetLanratraRuleId, so it should be unique per channel.
        /// </summary>
        public string ThirdPartyId { get; set; } = "";

        public List<RulePrimitive> Primitives { get; set; } = new List<RulePrimitive>();

        public bool Enabled { get; set; } = false;

        public Rule()
        {
        }

        public Rule(string name)
        {
            Name = name;
        }
    }

    public class RulePrimitive
    {
        /// <summary>
        /// Polygon vertices in frame coordinates.
        /// </summary>
        public List<System.Windows.Point> PolyPoints { get; set; } = new List<System.Windows.Point>();
    }
}
