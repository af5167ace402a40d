using System;
using System.Globalization;
using Pritelio.Application.Security.Properties;

namespace Pritelio.Application.Security.HaspKey
{
    /// <summary>
    /// The four parameters of one device call. The device reads and writes them in place, so the
    /// values are read back after the call.
    /// </summary>
    public class HaspCallParameters
    {
        internal readonly object[] parameters = new object[4];

        public HaspCallParameters(params object[] values)
        {
            if (values.Length > parameters.Length)
            {
                throw new ArgumentException(Resources.HaspCall4Parameters, "values");
            }
            values.CopyTo(parameters, 0);
        }

        public int Value1
        {
            get { return ValueOf(0); }
        }

        public int Value2
        {
            get { return ValueOf(1); }
        }

        public int Value3
        {
            get { return ValueOf(2); }
        }

        public int Value4
        {
            get { return ValueOf(3); }
        }

        public object Parameter4
        {
            get { return parameters[3]; }
        }

        private int ValueOf(int index)
        {
            // A parameter left null reads as 0.
            return Convert.ToInt32(parameters[index], CultureInfo.InvariantCulture);
        }
    }
}
