// Stand-in for the uDPI framework's HART value encoding (uDPI.DataTypes.Communication.HART): how a package
// variable's value travels in HART commands 128 (read) and 129 (write). Values are big-endian by data type.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using uDPI.DataTypes.DataValues;

namespace uDPI.DataTypes.Communication.HART
{
    public static class HartCommands
    {
        public const byte ReadVariable = 128;
        public const byte WriteVariable = 129;
    }

    public static class HartValueCodec
    {
        public static byte[] Encode(DpiDataType dataType, object value)
        {
            var type = DataValue.GetClrType(dataType);
            if (type == typeof(string)) return Encoding.ASCII.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
            if (type == typeof(DateTime))
            {
                var date = (DateTime)value;
                return new[] { (byte)date.Day, (byte)date.Month, (byte)(date.Year - 1900) };
            }
            if (type == typeof(float)) return BigEndian(BitConverter.GetBytes(Convert.ToSingle(value, CultureInfo.InvariantCulture)));
            if (type == typeof(double)) return BigEndian(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
            if (type == typeof(bool)) return new[] { Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? (byte)1 : (byte)0 };
            ulong bits = unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(ulong)) bits = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
            int size = Size(dataType);
            var bytes = new byte[size];
            for (int i = 0; i < size; i++) bytes[size - 1 - i] = (byte)(bits >> (8 * i));
            return bytes;
        }

        public static object Decode(DpiDataType dataType, byte[] data)
        {
            var type = DataValue.GetClrType(dataType);
            if (type == typeof(string)) return Encoding.ASCII.GetString(data);
            if (type == typeof(DateTime)) return new DateTime(data[2] + 1900, data[1], data[0]);
            if (type == typeof(float)) return BitConverter.ToSingle(BigEndian(data), 0);
            if (type == typeof(double)) return BitConverter.ToDouble(BigEndian(data), 0);
            if (type == typeof(bool)) return data[0] != 0;
            ulong bits = data.Aggregate(0UL, (acc, b) => (acc << 8) | b);
            int size = data.Length;
            bool signed = type == typeof(sbyte) || type == typeof(short) || type == typeof(int) || type == typeof(long);
            if (signed && size < 8 && (bits & (1UL << (8 * size - 1))) != 0) bits |= ulong.MaxValue << (8 * size);
            return signed ? Convert.ChangeType(unchecked((long)bits), type, CultureInfo.InvariantCulture)
                          : Convert.ChangeType(bits, type, CultureInfo.InvariantCulture);
        }

        private static int Size(DpiDataType dataType)
        {
            switch (dataType)
            {
                case DpiDataType.Int16: case DpiDataType.UInt16: case DpiDataType.BitString16: return 2;
                case DpiDataType.Int24: case DpiDataType.UInt24: return 3;
                case DpiDataType.Int32: case DpiDataType.UInt32: case DpiDataType.BitString32:
                case DpiDataType.Time: case DpiDataType.Time_Value: case DpiDataType.Duration: return 4;
                case DpiDataType.Int64: case DpiDataType.UInt64: case DpiDataType.BitString64: return 8;
                default: return 1;
            }
        }

        private static byte[] BigEndian(byte[] bytes)
        {
            var copy = (byte[])bytes.Clone();
            if (BitConverter.IsLittleEndian) Array.Reverse(copy);
            return copy;
        }
    }
}
