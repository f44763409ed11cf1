/*
 * Wraps a ulong WAMP identifier in a struct. Null holds 0, below min, so it never equals a Random
 * result. Random draws from one shared generator and byte buffer, and Next adds one with no bound
 * check.
 */
using System;

namespace almedor.wamp
{
    public struct Id
    {
        public static Id Null = new Id(0);
        public const ulong min = 1;
        public const ulong max = 9007199254740992;

        private static Random random = new Random();
        private static byte[] bytebuf = new byte[8];


        public static Id Random()
        {
            random.NextBytes(bytebuf);
            Id rv = new Id();
            // The 64 random bits are taken modulo (max - min) and then min is added, which gives 1
            // through max - 1; a draw of 0 maps to 1.
            rv.value = (BitConverter.ToUInt64(bytebuf, 0) % (max - min)) + min;
            return rv;
        }

        public static Id Next(Id id)
        {
            Id rv = new Id();
            rv.value = id.value + 1;
            return rv;
        }

        ulong value;



        public Id(ulong v)
        {
            value = v;
        }

        public ulong Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }



    };


}
