/*
 * Renders a long value as one parameter split into numbered chunks of at most 200 characters, so
 * each chunk stays within the three-digit length that LPack writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace renrelio.VBECS.XWBRPCBroker
{
    internal class XubRpcGlobalParatemer : XubRpcParatemerBase
    {
        private readonly string _innerValue;
        private int _chunkSize = 200;

        public XubRpcGlobalParatemer(string innerValue)
        {
            _innerValue = innerValue;
        }

        /// <summary>
        /// Size of chunk i: the full chunkSize while more text follows, otherwise the remainder.
        /// For length 450 and size 200 the chunks are 200, 200 and 50.
        /// </summary>
        private static int get_next_size(int length, int i, int chunkSize)
        {
            if (length > chunkSize * (i + 1))
            {
                return chunkSize;
            }

            return length - chunkSize * i;
        }

        private static IEnumerable<string> split(string str, int chunkSize)
        {
            return Enumerable.Range(0, (int) Math.Ceiling((double) str.Length / chunkSize))
                .Select(i => str.Substring(i * chunkSize, get_next_size(str.Length, i, chunkSize)))
                .ToList();
        }

        public override string GetString()
        {
            var paramStrDescriptor = "3";

            // A null value throws from str.Length in split; an empty value gives no chunks and
            // renders "3f".
            var splited = split(_innerValue, _chunkSize);
            int i = 0;

            foreach (var value in splited)
            {
                if (i > 0)
                {
                    paramStrDescriptor += "t";
                }

                // Each chunk is its packed index followed by its packed text, so chunk 0 starts
                // "0010"; every chunk after the first is preceded by "t".
                paramStrDescriptor += XubRpcUtils.LPack(i.ToString()) + XubRpcUtils.LPack(value);

                i++;
            }

            return paramStrDescriptor + "f";
        }
    }
}
