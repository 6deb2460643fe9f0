/*
 * Concatenates RPC parameter strings for the message classes, appending each parameter's GetString
 * output in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace renrelio.VBECS.XWBRPCBroker.Extensions
{
    //Support methods for a IEnumerable
    internal static class XubRpcExtensions
    {
        public static string AggregateRpcs(this IEnumerable<XubRpcParatemerBase> source)
        {
            if (source == null)
            {
                throw new ArgumentException("Can't aggregate NULL collection");
            }

            // Example: parameters rendering "0000f" then "00011f" give "50000f00011f"; an empty
            // list gives "5".
            return source.Aggregate("5", (current, parameter) => current + parameter.GetString());
        }
    }
}
