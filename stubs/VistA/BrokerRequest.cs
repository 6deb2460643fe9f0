// Stand-in for the VistA server's RPC broker listener: reads one XWB request (as XwbRpcBroker in 007 writes them).
using System;
using System.Collections.Generic;
using System.Text;

namespace VBECS.Stubs.VistA
{
    /// <summary>
    /// One XWB request, the bytes before its EOT: <c>[XWB]</c> and 5 digits (the second is 1 for an RPC), for a command
    /// its length-prefixed name, for an RPC its length-prefixed version and name, then <c>5</c> and the parameters: a
    /// literal <c>0</c> + 3-digit length + value + <c>f</c>, a list <c>3</c> + chunks (3-digit length + subscript, 3-digit
    /// length + value) separated by <c>t</c> + <c>f</c>, or a null <c>4f</c>.
    /// </summary>
    internal sealed class BrokerRequest
    {
        private readonly string _text;
        private int _position;

        /// <summary>Whether this is an RPC (else a command, such as TCPConnect)</summary>
        public bool IsRpc;

        /// <summary>The name of the RPC or command</summary>
        public string Name;

        /// <summary>The parameters: a literal's value, a list's values joined in order, or null</summary>
        public readonly List<string> Parameters = new List<string>();

        private BrokerRequest(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The request, or null when the text is not one
        /// </summary>
        public static BrokerRequest Parse(string text)
        {
            var request = new BrokerRequest(text);
            try
            {
                request.expect("[XWB]");
                var header = request.number(5);
                request.IsRpc = header / 1000 % 10 == 1;
                if (request.IsRpc)
                {
                    request.take(request.take(1)[0]); // the RPC version
                }
                request.Name = request.take(request.take(1)[0]);
                request.expect("5");
                while (request._position < text.Length)
                {
                    request.Parameters.Add(request.parameter());
                }
                return request;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private string parameter()
        {
            switch (take(1))
            {
                case "0":
                    var value = take(number(3));
                    expect("f");
                    return value;
                case "3":
                    var values = new StringBuilder();
                    if (_position < _text.Length && _text[_position] == 'f')
                    {
                        _position++;
                        return string.Empty;
                    }
                    do
                    {
                        take(number(3)); // the subscript
                        values.Append(take(number(3)));
                    } while (take(1) == "t");
                    if (_text[_position - 1] != 'f')
                    {
                        throw new FormatException("A list parameter must end with f");
                    }
                    return values.ToString();
                case "4":
                    expect("f");
                    return null;
                default:
                    throw new FormatException("Unknown parameter type");
            }
        }

        private string take(int length)
        {
            if (length > _text.Length - _position)
            {
                throw new FormatException("The request ends too early");
            }
            var text = _text.Substring(_position, length);
            _position += length;
            return text;
        }

        private void expect(string text)
        {
            if (take(text.Length) != text)
            {
                throw new FormatException("Expected '" + text + "'");
            }
        }

        private int number(int digits)
        {
            var text = take(digits);
            foreach (var c in text)
            {
                if (c < '0' || c > '9')
                {
                    throw new FormatException("Expected " + digits + " digits");
                }
            }
            return int.Parse(text);
        }
    }
}
