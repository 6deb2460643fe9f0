/*
 * Holds an RPC parameter position checked against the range 1 through
 * GlobalConfig.MaxRpcParametersNumber, which is 10 by default.
 */
using System;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class ParameterPosition
	{
		private int _position;

		public ParameterPosition(int parameterPosition)
		{
			if (parameterPosition < 1 || parameterPosition > GlobalConfig.MaxRpcParametersNumber)
			{
				throw new ArgumentOutOfRangeException("parameterPosition", SR.Exceptions.InvalidRpcParameterPosition(1,
					GlobalConfig.MaxRpcParametersNumber, parameterPosition));
			}

			_position = parameterPosition;
		}

		public static ParameterPosition Parse(string parameterPositionString)
		{
			if (parameterPositionString == null)
			{
				throw new ArgumentNullException("parameterPositionString");
			}

			// "3" gives position 3, while "11" fails the range check and its message is reused in
			// StringParseException. "abc" or "99999999999" raises FormatException or
			// OverflowException, which is wrapped with a range message. The range catch must come
			// first because ArgumentOutOfRangeException is also an ArgumentException.
			try
			{
				return new ParameterPosition(int.Parse(parameterPositionString));
			}
			catch (ArgumentOutOfRangeException aoor)
			{
				throw new StringParseException(aoor.Message);
			}
			catch (Exception ee)
			{
				if (ee is FormatException || ee is OverflowException || ee is ArgumentException)
				{
					throw new StringParseException(SR.Exceptions.InvalidRpcParameterPosition(1,
						GlobalConfig.MaxRpcParametersNumber, parameterPositionString), ee);
				}
				else 
				{
					throw;
				}
			}
		}

		public int ToInt32()
		{
			return _position;
		}

		public override string ToString()
		{
			return _position.ToString();
		}
	}
}
