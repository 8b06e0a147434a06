/*
 * Defines the conversion and arithmetic behaviour of three numeric stack values: a 64-bit integer,
 * a double and a float. The As* readers cast with C#'s default conversions, which truncate toward
 * zero. ChangeType instead converts inside checked expressions, so a value that does not fit
 * throws OverflowException. The static arithmetic helpers take StackValue operands and always
 * return a new value object, leaving both operands unchanged. The floating-point helpers first
 * pass each operand through AsUnsigned when isUnsigned is set.
 */
using System;

public partial class Arithmetic
{
    #region Numeric Types

    public sealed partial class Int64Value : NumberBase
    {
        /// <summary>
        /// Converts the stored long to the primitive named by targetType and returns it boxed.
        /// unsignedSource selects the unsigned path, which casts the value to ulong before
        /// narrowing it.
        /// </summary>
        public override object ChangeType(Type targetType, bool unsignedSource)
        {
            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    {
                        // Checked covers the whole expression, so the inner cast to ulong is
                        // checked as well. With unsignedSource set, a negative longValue therefore
                        // throws OverflowException at that cast, before the narrowing step. On the
                        // signed path, -1 fits and returns -1, while 200 throws.
                        return unsignedSource ? checked((sbyte)(ulong)longValue) : checked((sbyte)longValue);
                    }

                case TypeCode.Byte:
                    {
                        return unsignedSource ? checked((byte)(ulong)longValue) : checked((byte)longValue);
                    }

                case TypeCode.Int16:
                    {
                        return unsignedSource ? checked((short)(ulong)longValue) : checked((short)longValue);
                    }

                case TypeCode.UInt16:
                    {
                        // The intermediate type here is uint, not ulong. With unsignedSource set,
                        // any value outside 0..4294967295 throws at that inner checked cast.
                        return unsignedSource ? checked((ushort)(uint)longValue) : checked((ushort)longValue);
                    }

                case TypeCode.Int32:
                    {
                        return unsignedSource ? checked((int)(ulong)longValue) : checked((int)longValue);
                    }

                case TypeCode.UInt32:
                    {
                        return unsignedSource ? checked((uint)(ulong)longValue) : checked((uint)longValue);
                    }

                case TypeCode.Int64:
                    {
                        // On the signed path, no conversion is needed and the value is returned as
                        // is. The unsigned path still throws for any negative value.
                        return unsignedSource ? checked((long)(ulong)longValue) : longValue;
                    }

                case TypeCode.UInt64:
                    {
                        // Unchecked reinterprets the bits, so with unsignedSource set, -1 becomes
                        // 18446744073709551615. The signed path throws OverflowException for any
                        // negative value.
                        return unsignedSource ? unchecked((ulong)longValue) : checked((ulong)longValue);
                    }

                case TypeCode.Double:
                    {
                        // Under an unsigned source, -1 reads as 18446744073709551615 and becomes
                        // about 1.8446744073709552E19. Large values lose precision because a
                        // double has a 53-bit mantissa.
                        return unsignedSource ? (double)unchecked((ulong)longValue) : (double)longValue;
                    }

                default:
                    {
                        // IntPtr and UIntPtr report TypeCode.Object, so they are reached only
                        // through this default branch. In a 32-bit process, their constructors
                        // throw OverflowException for values outside the 32-bit range.
                        if (targetType == typeof(IntPtr))
                        {
                            return new IntPtr(unsignedSource ? checked((long)(ulong)longValue) : longValue);
                        }
                        else if (targetType == typeof(UIntPtr))
                        {
                            return new UIntPtr(unsignedSource ? unchecked((ulong)longValue) : checked((ulong)longValue));
                        }
                        else
                        {
                            // Every other target throws here, including Single, Decimal, Boolean
                            // and Char.
                            throw new ArgumentException();
                        }
                    }
            }
        }

        public override object GetRawValue()
        {
            return longValue;
        }

        public override bool AsBoolean()
        {
            // Any nonzero value reads as true, negative values included.
            return longValue != 0L;
        }
        public static StackValue Negate(StackValue value)
        {
            return new Int64Value(-value.AsInt64());
        }

        public static StackValue ShiftRight(StackValue value, StackValue shift, bool isUnsigned)
        {
            // The unsigned path shifts a ulong, which fills from the left with zeros: -8 >> 1
            // gives 9223372036854775804. The signed path keeps the sign: -8 >> 1 gives -4. C#
            // masks a 64-bit shift count to its low six bits, so a count of 65 acts as 1.
            return isUnsigned ? new Int64Value((long)(value.AsUInt64() >> shift.AsInt32())) : new Int64Value(value.AsInt64() >> shift.AsInt32());
        }
    }

    public sealed partial class DoubleValue : NumberBase
    {
        private double doubleValue;

        public DoubleValue(double value)
        {
            doubleValue = value;
        }

        public override sbyte AsSByte()
        {
            // These casts truncate toward zero, so 3.9 gives 3 and -3.9 gives -3. They run in the
            // project's default overflow context and do not check for out-of-range input.
            return (sbyte)doubleValue;
        }

        public override short AsInt16()
        {
            return (short)doubleValue;
        }

        public override int AsInt32()
        {
            return (int)doubleValue;
        }

        public override uint AsUInt32()
        {
            return (uint)doubleValue;
        }

        public override IntPtr AsIntPtr()
        {
            // The conversion follows the pointer size of the process. A 4-bit-wide IntPtr.Size of
            // 4 means a 32-bit int conversion; otherwise the value goes through long.
            return IntPtr.Size == 4 ? new IntPtr((int)doubleValue) : new IntPtr((long)doubleValue);
        }

        public override char AsChar()
        {
            // The value passes through ushort before reaching char, so 65.7 becomes 65 and then
            // 'A'.
            return (char)(ushort)doubleValue;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public override double AsDouble()
        {
            return doubleValue;
        }

        public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            double sum;
            // With isUnsigned set, both operands are read as unsigned first, so an int64 -1 adds as
            // 18446744073709551615. Otherwise they are read as they are.
            if (isUnsigned)
            {
                sum = left.AsUnsigned().AsDouble() + right.AsUnsigned().AsDouble();
            }
            else
            {
                sum = left.AsDouble() + right.AsDouble();
            }
            return new DoubleValue(sum);
        }

        public override StackValue Resolve()
        {
            // Returns a fresh instance holding the same double, rather than this object.
            return new DoubleValue(doubleValue);
        }

        public static StackValue Negate(StackValue value)
        {
            return new DoubleValue(-value.AsDouble());
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            double leftValue;
            if (isUnsigned)
                leftValue = left.AsUnsigned().AsDouble();
            else
                leftValue = left.AsDouble();
            // This reads the right operand the same way as the left: through AsUnsigned when
            // isUnsigned is set.
            double rightValue = (isUnsigned ? right.AsUnsigned() : right).AsDouble();
            // Floating-point arithmetic never overflows in C#; results become Infinity, so
            // checkOverflow has no effect.
            return new DoubleValue(leftValue * rightValue);
        }
    }

    public sealed partial class SingleValue : NumberBase
    {
        private float singleValue;

        public SingleValue(float value)
        {
            singleValue = value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)singleValue;
        }

        public override byte AsByte()
        {
            return (byte)singleValue;
        }

        public override short AsInt16()
        {
            return (short)singleValue;
        }

        public override ushort AsUInt16()
        {
            return (ushort)singleValue;
        }

        public override int AsInt32()
        {
            return (int)singleValue;
        }

        public override uint AsUInt32()
        {
            return (uint)singleValue;
        }

        public override long AsInt64()
        {
            return (long)singleValue;
        }

        public override ulong AsUInt64()
        {
            return (ulong)singleValue;
        }

        public override IntPtr AsIntPtr()
        {
            // The conversion follows the process pointer size, as in the double version.
            return IntPtr.Size == 4 ? new IntPtr((int)singleValue) : new IntPtr((long)singleValue);
        }

        public override UIntPtr ToUIntPtr()
        {
            // This mirrors AsIntPtr for the unsigned pointer type, converting through uint or
            // ulong.
            return UIntPtr.Size == 4 ? new UIntPtr((uint)singleValue) : new UIntPtr((ulong)singleValue);
        }

        public override char AsChar()
        {
            return (char)(ushort)singleValue;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        public override double AsDouble()
        {
            // The float widens to double without any loss of precision.
            return singleValue;
        }

        public override float AsSingle()
        {
            return singleValue;
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            float leftValue;
            if (isUnsigned)
                leftValue = left.AsUnsigned().AsSingle();
            else
            {
                leftValue = left.AsSingle();
            }
            float rightValue;
            if (isUnsigned)
                rightValue = right.AsUnsigned().AsSingle();
            else
            {
                rightValue = right.AsSingle();
            }
            // checkOverflow has no effect for floats. Overflow produces Infinity, not an exception.
            return new SingleValue(leftValue - rightValue);
        }

        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
        {
            float leftValue = (isUnsigned ? left.AsUnsigned() : left).AsSingle();
            float rightValue = (isUnsigned ? right.AsUnsigned() : right).AsSingle();
            // Float division does not throw. For example, 1f / 0f gives Infinity and 0f / 0f gives
            // NaN. For this reason no checkOverflow flag is taken.
            return new SingleValue(leftValue / rightValue);
        }

        public override Type AsType()
        {
            return typeof(float);
        }

        public override bool AsBoolean()
        {
            // Convert.ToBoolean treats any nonzero value as true, and NaN counts as nonzero.
            return Convert.ToBoolean(singleValue);
        }

        public override StackValue Resolve()
        {
            // SetRawValue changes singleValue in place. Returning a new instance keeps later
            // writes to one copy from reaching the other.
            return new SingleValue(singleValue);
        }

        public static StackValue Negate(StackValue value)
        {
            return new SingleValue(-value.AsSingle());
        }

        /// <summary>
        /// Encodes the ordering as an IntegerValue: 2 for equal, 4 for greater and 1 otherwise. Any
        /// comparison involving NaN is false in both tests, so NaN operands yield 1. For example,
        /// 3f vs 5f gives 1, and 5f vs 3f gives 4.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
        {
            int result;
            float leftValue = (isUnsigned ? left.AsUnsigned() : left).AsSingle();
            float rightValue = (isUnsigned ? right.AsUnsigned() : right).AsSingle();
            if (leftValue == rightValue)
            {
                result = 2;
            }
            else if (leftValue > rightValue)
            {
                result = 4;
            }
            else
            {
                result = 1;
            }
            return new IntegerValue(result);
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            float leftValue;
            float rightValue;
            if (isUnsigned)
            {
                leftValue = left.AsUnsigned().AsSingle();
                rightValue = right.AsUnsigned().AsSingle();
            }
            else
            {
                leftValue = left.AsSingle();
                rightValue = right.AsSingle();
            }
            return new SingleValue(leftValue * rightValue);
        }

        public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            float leftValue = (isUnsigned ? left.AsUnsigned() : left).AsSingle();
            float rightValue = isUnsigned ? right.AsUnsigned().AsSingle() : right.AsSingle();
            return new SingleValue(leftValue + rightValue);
        }

        public override object GetRawValue()
        {
            return singleValue;
        }

        public override void SetRawValue(object value)
        {
            // Convert.ToSingle requires an IConvertible value. Null becomes 0, and a string is
            // parsed using the current culture.
            singleValue = Convert.ToSingle(value);
        }

        /// <summary>
        /// Converts the stored float inside checked expressions. Fractions truncate, so 3.7f
        /// converts to 3. NaN, or a value outside the target range, throws OverflowException.
        /// </summary>
        public override object ChangeType(Type targetType, bool unsignedSource)
        {
            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    {
                        // With unsignedSource set, the value first passes a checked cast to uint,
                        // so a negative float throws even though it would fit in an sbyte.
                        return unsignedSource ? checked((sbyte)(uint)singleValue) : checked((sbyte)singleValue);
                    }

                case TypeCode.Byte:
                    {
                        // unsignedSource is ignored here and in the UInt16, Int32, UInt32 and
                        // UInt64 cases.
                        return checked((byte)singleValue);
                    }

                case TypeCode.Int16:
                    {
                        return unsignedSource ? checked((short)(uint)singleValue) : checked((short)singleValue);
                    }

                case TypeCode.UInt16:
                    {
                        return checked((ushort)singleValue);
                    }

                case TypeCode.Int32:
                    {
                        return checked((int)singleValue);
                    }

                case TypeCode.UInt32:
                    {
                        return checked((uint)singleValue);
                    }

                case TypeCode.UInt64:
                    {
                        return checked((ulong)singleValue);
                    }

                // Int64, Single and Double have no case of their own. They land here and throw
                // ArgumentException, because only IntPtr and UIntPtr are handled.
                default:
                    {
                        if (targetType == typeof(IntPtr))
                        {
                            // The value is converted to long under a checked cast before being
                            // wrapped. A 32-bit process can still throw OverflowException in the
                            // IntPtr constructor.
                            return new IntPtr(checked((long)singleValue));
                        }
                        else if (targetType == typeof(UIntPtr))
                        {
                            return new UIntPtr(checked((ulong)singleValue));
                        }
                        else
                        {
                            throw new ArgumentException();
                        }
                    }
            }
        }
    }
    #endregion
}
