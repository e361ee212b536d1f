/*
 * Timestamped batch of results of any element type, such as tracking or plate data.
 */
using System;
using System.Collections.Generic;

namespace Lanratra.Analytics.Contract.DataClasses
{
    public class MetaData<T>
    {
        public DateTime TimeStamp { get; }
        public List<T> Data { get; }

        public MetaData(DateTime timeStamp, List<T> data)
        {
            TimeStamp = timeStamp;
            Data = data;
        }
    }
}
