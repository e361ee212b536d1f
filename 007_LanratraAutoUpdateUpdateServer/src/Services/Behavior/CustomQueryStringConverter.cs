/*
 * Extends the WCF query string converter with comma-separated List<long> and List<int> values in
 * both directions and hands every other type to the base converter. CanConvert has to accept the
 * two list types for them to be usable as query parameters. ConvertStringToValue parses incoming
 * text, and ConvertValueToString writes the same comma format back, so values round-trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Dispatcher;

namespace Lanratra.AutoUpdate.UpdateServer.Services.Behavior
{
    public class CustomQueryStringConverter : QueryStringConverter
    {
        public override bool CanConvert(Type type)
        {
            if (type == typeof(List<long>))
                return true;

            if (type == typeof(List<int>))
                return true;

            return base.CanConvert(type);
        }

        public override object ConvertStringToValue(string parameter, Type parameterType)
        {
            try
            {
                if (parameterType == typeof(List<long>))
                {
                    var longList = new List<long>();
                    // Entries that do not parse are skipped rather than rejected: "1,x,3" yields
                    // [1, 3], and an empty string yields an empty list. The int branch below
                    // follows the same rule.
                    foreach (var str in parameter.Split(','))
                    {
                        if (Int64.TryParse(str, out long id))
                            longList.Add(id);
                    }

                    return longList;
                }

                if (parameterType == typeof(List<int>))
                {
                    var intList = new List<int>();
                    foreach (var str in parameter.Split(','))
                    {
                        if (int.TryParse(str, out int id))
                            intList.Add(id);
                    }

                    return intList;
                }

                else
                {
                    // All other conversions are handled by the default
                    // implementation.
                    return base.ConvertStringToValue(parameter, parameterType);
                }
            }
            catch when (parameterType == typeof(List<long>) || parameterType == typeof(List<int>))
            {
                // A list that cannot be read yields null in place of a fault; errors of the base
                // converter reach the caller, so the request is rejected.
                return null;
            }
        }

        /// <summary>
        /// Joins with commas in the same format the parser reads, so [1, 3] gives "1,3"; a
        /// parameter that is not the matching list type gives an empty string.
        /// </summary>
        public override string ConvertValueToString(object parameter, Type parameterType)
        {
            if (parameterType == typeof(List<long>))
            {
                var result = "";
                if (parameter is List<long> longList)
                {
                    result = string.Join(",", longList);
                }

                return result;
            }

            if (parameterType == typeof(List<int>))
            {
                var result = "";
                if (parameter is List<int> intList)
                {
                    result = string.Join(",", intList);
                }

                return result;
            }

            else
            {
                // All other conversions are handled by the default
                // implementation.
                return base.ConvertValueToString(parameter, parameterType);
            }
        }
    }
}
