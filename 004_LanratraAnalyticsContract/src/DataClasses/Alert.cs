/*
 * Immutable record of a rule alert, pairing the third-party rule id with when it fired.
 */
using System;

namespace Lanratra.Analytics.Contract.DataClasses
{
    public class Alert
    {
        public string ThirdPartyRuleId { get; }
        public DateTime TimeStamp { get; }


        public Alert(string thirdPartyId, DateTime timeStamp)
        {
            ThirdPartyRuleId = thirdPartyId;
            TimeStamp = timeStamp;
        }
    }
}
