/*
 * Turns each raw reply frame into a message. The first two bytes must be zero and the rest is read
 * as text; a reply reading "not authenticated" in any letter case becomes an ErrorMessage.
 */
using System;
using renrelio.VBECS.Communication.Common;

namespace renrelio.VBECS.XWBRPCBroker
{
    public class XwbBrokerMessageFactory : IMessageFactory
    {
        public IMessage CreateMessage(byte[] bytes)
        {
            // Two bytes is the minimum; two zero bytes leave an empty data array.
            if (bytes == null || bytes.Length < 2)
            {
                throw new ArgumentException("XwbBrokerMessageFactory: Not enough data is deceived");
            }

            // Check SS & AS segments
            if (bytes[0] > 0)
            {
                // The error wraps the whole buffer, segment bytes included, so the raw reply stays
                // available.
                return new ErrorMessage(new XWBRPCException("Security Segment is not empty"), new TextMessage(bytes));
            }

            if (bytes[1] > 0)
            {
                return new ErrorMessage(new XWBRPCException("Application Segment is not empty"), new TextMessage(bytes));
            }

            var dataBytes = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, dataBytes, 0, bytes.Length - 2);

            var receivedMessage = new TextMessage(dataBytes);

            var msgtext = receivedMessage.Text.ToUpper();
            // ToUpper makes the match case-insensitive, but only a match on the whole text counts.
            if (msgtext == "NOT AUTHENTICATED")
            {
                return new ErrorMessage(new XWBRPCException("not authenticated"), receivedMessage);
            }

            return new TextMessage(dataBytes);
        }
    }
}
