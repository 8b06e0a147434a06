/*
 * Sealed nested classes each hold one typed value (double, string, short, ushort, bool, char,
 * byte, sbyte, uint, ulong, an object reference or a pointer) and hand it out in other widths,
 * mostly through plain C# casts that truncate or wrap. Most types pair GetRawValue, which returns
 * the stored value boxed, with SetRawValue, which replaces it through a Convert call that can
 * throw where the casts would wrap. Resolve builds a fresh wrapper around the same value, and the
 * small integer types widen to IntegerValue through AsPrimitive. DoubleValue's static operators
 * read both operands as doubles, and both Compare methods encode their result as 1 for less, 2 for
 * equal and 4 for greater. PointerValue keeps the boxed pointer next to a StackValue built from it
 * and passes conversions to that StackValue.
 */
using System;

public partial class Arithmetic
{
    public sealed partial class DoubleValue : NumberBase
    {
        /// <summary>
        /// The cast drops any fraction, so 3.9 gives 3. In unchecked context, NaN and out-of-range
        /// values such as -1.0 give a result the C# language leaves unspecified.
        /// </summary>
        public override ulong AsUInt64()
        {
            return (ulong)doubleValue;
        }

        /// <summary>
        /// Truncates toward zero, so 65535.7 gives 65535. Values outside 0..65535 have an
        /// unspecified result in unchecked context.
        /// </summary>
        public override ushort AsUInt16()
        {
            return (ushort)doubleValue;
        }

        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
        {
            // When isUnsigned is set, each operand is read as unsigned before it is read as a double,
            // so an int64 -1 compares as 18446744073709551615.
            StackValue first = isUnsigned ? left.AsUnsigned() : left;
            double x = first.AsDouble();
            StackValue second = isUnsigned ? right.AsUnsigned() : right;
            double y = second.AsDouble();
            // NaN on either side fails both the == and the > test, so it lands in the last branch
            // and yields 1.
            int result;
            if (x == y)
            {
                result = 2;
            }
            else if (x > y)
            {
                result = 4;
            }
            else
            {
                // For example, x = 2 and y = 5 fail both tests above, so the result is the "less"
                // code 1.
                result = 1;
            }
            // The code is wrapped as an IntegerValue so callers receive it as an ordinary stack
            // value.
            return new IntegerValue(result);
        }

        public override float AsSingle()
        {
            // Rounds to the nearest float, and magnitudes beyond float range become infinity.
            return (float)doubleValue;
        }

        public override byte AsByte()
        {
            // The fraction is dropped. Results outside 0..255 are unspecified in unchecked
            // context.
            return (byte)doubleValue;
        }

        public override object GetRawValue()
        {
            return doubleValue;
        }

        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
        {
            StackValue first = isUnsigned ? left.AsUnsigned() : left;
            double x = first.AsDouble();
            StackValue second = isUnsigned ? right.AsUnsigned() : right;
            double y = second.AsDouble();
            // Plain IEEE division never throws, so 1 / 0 gives positive infinity and 0 / 0 gives
            // NaN.
            return new DoubleValue(x / y);
        }

        public override UIntPtr ToUIntPtr()
        {
            ulong result;
            // On a 32-bit process the value is narrowed to uint first, because the UIntPtr(ulong)
            // constructor throws OverflowException there when the value exceeds uint.MaxValue.
            if (IntPtr.Size == 4)
            {
                result = (uint)doubleValue;
            }
            else
            {
                result = (ulong)doubleValue;
            }
            return new UIntPtr(result);
        }

        public override void SetRawValue(object value)
        {
            // This is an unboxing cast, so the object must be a boxed double. A boxed int or float
            // throws InvalidCastException.
            doubleValue = (double)value;
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            StackValue first = isUnsigned ? left.AsUnsigned() : left;
            double x = first.AsDouble();
            StackValue second = isUnsigned ? right.AsUnsigned() : right;
            double y = second.AsDouble();
            // Follows IEEE rules, so 0.3 - 0.1 gives 0.19999999999999998 and no exception is
            // raised.
            return new DoubleValue(x - y);
        }

        public override bool AsBoolean()
        {
            // Convert.ToBoolean is true for any value other than zero, NaN included.
            return Convert.ToBoolean(doubleValue);
        }

        public override long AsInt64()
        {
            // Truncates toward zero, so -2.7 gives -2.
            return (long)doubleValue;
        }
    }

    /// <summary>
    /// Holds a string. The Object type code marks it as non-numeric for code that switches on
    /// GetTypeCode.
    /// </summary>
    public sealed class StringConstant : NumberBase
    {
        private string text;

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override void SetRawValue(object value)
        {
            // Any non-null object is stored as its string form, so a boxed 42 becomes "42", while
            // null stays null.
            text = value == null ? null : Convert.ToString(value);
        }

        public override string ToString()
        {
            return text;
        }

        public override bool AsBoolean()
        {
            // Truth depends only on the reference: any non-null string is true, whatever it
            // contains.
            return text != null;
        }

        public override Type AsType()
        {
            return typeof(string);
        }

        public override StackValue Resolve()
        {
            // A new wrapper is returned, so a later SetRawValue on either instance leaves the
            // other unchanged.
            return new StringConstant(text);
        }

        public override object GetRawValue()
        {
            return text;
        }

        public StringConstant(string text)
        {
            this.text = text;
        }
    }

    public sealed class Int16Value : StackValue
    {
        private short value;

        public override StackValue Resolve()
        {
            return new Int16Value(value);
        }

        public override NumberBase AsPrimitive()
        {
            // Sign-extends to a 32-bit IntegerValue, so -1 stays -1.
            return new IntegerValue(AsInt32());
        }

        public override byte AsByte()
        {
            // Keeps the low 8 bits: 300 gives 44 and -1 gives 255.
            return (byte)value;
        }

        public override void SetRawValue(object value)
        {
            // Unlike the casts, Convert.ToInt16 throws OverflowException outside -32768..32767, so
            // a boxed 40000 fails.
            this.value = Convert.ToInt16(value);
        }

        public override int AsInt32()
        {
            return value;
        }

        public override short AsInt16()
        {
            return value;
        }

        public override uint AsUInt32()
        {
            // Sign extension then reinterpretation turns -1 into 4294967295.
            return (uint)value;
        }

        public override object GetRawValue()
        {
            return value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override ushort AsUInt16()
        {
            // -1 becomes 65535 through two's-complement reinterpretation.
            return (ushort)value;
        }

        public Int16Value(short value)
        {
            this.value = value;
        }
    }

    public sealed partial class UInt16Value : StackValue
    {
        private ushort value;

        public UInt16Value(ushort value)
        {
            this.value = value;
        }

        public override object GetRawValue()
        {
            return value;
        }

        public override short AsInt16()
        {
            // Values above 32767 wrap negative, so 65535 gives -1.
            return (short)value;
        }

        public override void SetRawValue(object value)
        {
            // Throws OverflowException for negative inputs or inputs above 65535.
            this.value = Convert.ToUInt16(value);
        }

        public override ushort AsUInt16()
        {
            return value;
        }

        public override int AsInt32()
        {
            // Zero-extends, so 65535 stays 65535 and never turns negative here.
            return value;
        }

        public override StackValue Resolve()
        {
            return new UInt16Value(value);
        }

        public override NumberBase AsPrimitive()
        {
            return new IntegerValue(AsInt32());
        }

        public override sbyte AsSByte()
        {
            // The low 8 bits are reinterpreted as signed: 200 gives -56.
            return (sbyte)value;
        }

        public override uint AsUInt32()
        {
            return value;
        }

        public override byte AsByte()
        {
            return (byte)value;
        }
    }

    public sealed class BoolValue : StackValue
    {
        private bool value;

        public override int AsInt32()
        {
            // A true value maps to 1 and a false value to 0. AsPrimitive builds its IntegerValue
            // from this.
            return value ? 1 : 0;
        }

        public override void SetRawValue(object value)
        {
            // Numbers count as true when they are nonzero. Strings must parse as a boolean, or
            // FormatException is thrown.
            this.value = Convert.ToBoolean(value);
        }

        public override NumberBase AsPrimitive()
        {
            return new IntegerValue(AsInt32());
        }

        public override object GetRawValue()
        {
            return value;
        }

        public override StackValue Resolve()
        {
            return new BoolValue(value);
        }

        public BoolValue(bool value)
        {
            this.value = value;
        }
    }

    public sealed class CharValue : StackValue
    {
        private char value;

        public override object GetRawValue()
        {
            return value;
        }

        public override int AsInt32()
        {
            // Returns the UTF-16 code unit, so 'A' gives 65.
            return value;
        }

        public override Type AsType()
        {
            return typeof(char);
        }

        public override NumberBase AsPrimitive()
        {
            return new IntegerValue(AsInt32());
        }

        public override ushort AsUInt16()
        {
            return value;
        }

        public override StackValue Resolve()
        {
            return new CharValue(value);
        }

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override short AsInt16()
        {
            // Code units above 0x7FFF come out negative.
            return (short)value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override uint AsUInt32()
        {
            return value;
        }

        public override void SetRawValue(object value)
        {
            // Numbers outside 0..65535 throw OverflowException. A string must hold exactly one
            // character.
            this.value = Convert.ToChar(value);
        }

        public CharValue(char value)
        {
            this.value = value;
        }
    }

    public sealed partial class ByteValue : StackValue
    {
        private byte value;

        public ByteValue(byte value)
        {
            this.value = value;
        }

        public override uint AsUInt32()
        {
            return value;
        }

        public override byte AsByte()
        {
            return value;
        }

        public override short AsInt16()
        {
            return value;
        }

        public override ushort AsUInt16()
        {
            return value;
        }

        public override sbyte AsSByte()
        {
            // Reinterprets the bits, so 255 gives -1.
            return (sbyte)value;
        }

        public override object GetRawValue()
        {
            return value;
        }

        public override StackValue Resolve()
        {
            return new ByteValue(value);
        }

        public override void SetRawValue(object value)
        {
            // Throws OverflowException outside 0..255.
            this.value = Convert.ToByte(value);
        }

        public override int AsInt32()
        {
            return value;
        }

        public override NumberBase AsPrimitive()
        {
            return new IntegerValue(AsInt32());
        }
    }

    public sealed partial class SByteValue : StackValue
    {
        private sbyte value;

        public SByteValue(sbyte value)
        {
            this.value = value;
        }

        public override object GetRawValue()
        {
            return value;
        }

        public override ushort AsUInt16()
        {
            // Sign extension then wrap: -1 gives 65535.
            return (ushort)value;
        }

        public override int AsInt32()
        {
            return value;
        }

        public override sbyte AsSByte()
        {
            return value;
        }

        public override uint AsUInt32()
        {
            // -1 gives 4294967295.
            return (uint)value;
        }

        public override short AsInt16()
        {
            return value;
        }

        public override NumberBase AsPrimitive()
        {
            return new IntegerValue(AsInt32());
        }

        public override Type AsType()
        {
            return typeof(sbyte);
        }

        public override void SetRawValue(object value)
        {
            // Throws OverflowException outside -128..127.
            this.value = Convert.ToSByte(value);
        }

        public override StackValue Resolve()
        {
            return new SByteValue(value);
        }

        public override byte AsByte()
        {
            // -1 gives 255, -128 gives 128.
            return (byte)value;
        }
    }

    public sealed class UInt32Value : StackValue
    {
        private uint value;

        public override StackValue Resolve()
        {
            return new UInt32Value(value);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override int AsInt32()
        {
            // Values above int.MaxValue wrap, so 4294967295 gives -1. AsPrimitive inherits this
            // wrap.
            return (int)value;
        }

        public override NumberBase AsPrimitive()
        {
            return new IntegerValue(AsInt32());
        }

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override short AsInt16()
        {
            return (short)value;
        }

        public override uint AsUInt32()
        {
            return value;
        }

        public override ushort AsUInt16()
        {
            return (ushort)value;
        }

        public override object GetRawValue()
        {
            return value;
        }

        public override void SetRawValue(object value)
        {
            this.value = Convert.ToUInt32(value);
        }

        public UInt32Value(uint value)
        {
            this.value = value;
        }
    }

    public sealed partial class UInt64Value : StackValue
    {
        private ulong value;

        public UInt64Value(ulong value)
        {
            this.value = value;
        }

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override short AsInt16()
        {
            return (short)value;
        }

        public override StackValue Resolve()
        {
            return new UInt64Value(value);
        }

        public override ushort AsUInt16()
        {
            return (ushort)value;
        }

        public override NumberBase AsPrimitive()
        {
            // Widens to Int64Value rather than IntegerValue, so no bits are lost, though
            // ulong.MaxValue is read as -1.
            return new Int64Value(AsInt64());
        }

        public override object GetRawValue()
        {
            return value;
        }

        public override uint AsUInt32()
        {
            return (uint)value;
        }

        public override void SetRawValue(object value)
        {
            this.value = Convert.ToUInt64(value);
        }

        public override Type AsType()
        {
            return typeof(ulong);
        }

        public override int AsInt32()
        {
            // Keeps only the low 32 bits: 4294967296 gives 0.
            return (int)value;
        }

        public override long AsInt64()
        {
            return (long)value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override ulong AsUInt64()
        {
            return value;
        }
    }

    /// <summary>
    /// Holds an arbitrary object reference. Its truth value is its non-nullness, and comparison is
    /// by identity.
    /// </summary>
    public sealed class BoxedObject : NumberBase
    {
        private object value;

        public override void SetRawValue(object value)
        {
            this.value = value;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override bool AsBoolean()
        {
            return value != null;
        }

        public override object GetRawValue()
        {
            return value;
        }

        /// <summary>
        /// Compares by reference only, using the same 1, 2 and 4 codes as DoubleValue.Compare. Two nulls
        /// or the same instance give 2. A non-null left operand with a null right operand gives 4.
        /// Every other case gives 1, including a null left operand and two distinct non-null
        /// objects.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right)
        {
            object first = left.GetRawValue();
            object second = right.GetRawValue();
            int result;
            // On object-typed operands == compares references, so two separately boxed 5s are
            // unequal here and yield 1.
            if (first == second)
            {
                result = 2;
            }
            else if (second == null)
            {
                result = 4;
            }
            else
            {
                result = 1;
            }
            return new IntegerValue(result);
        }

        public override StackValue Resolve()
        {
            // The new wrapper shares the same object reference. The referenced object itself is
            // not duplicated.
            return new BoxedObject(value);
        }

        public BoxedObject(object value)
        {
            this.value = value;
        }
    }

    public sealed partial class PointerValue : NumberBase
    {
        private Type boxedType;
        /// <summary>
        /// Numeric view of the boxed pointer, derived from it. The conversion overrides below read
        /// from this field.
        /// </summary>
        private StackValue inner;
        /// <summary>
        /// The boxed pointer exactly as supplied, returned by GetRawValue.
        /// </summary>
        private object boxedValue;

        public PointerValue(object boxedPointer, Type pointerType)
        {
            // Assigned before SetRawValue so that the instance is fully populated once the
            // constructor returns.
            boxedType = pointerType;
            SetRawValue(boxedPointer);
        }

        public override object GetRawValue()
        {
            return boxedValue;
        }

        public override void SetRawValue(object value)
        {
            boxedValue = value;
            // Rebuilding inner on every set keeps the numeric view in step with boxedValue.
            // Assigning boxedValue alone would leave conversions reporting the old pointer.
            inner = FromObject(value);
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override TypeCode GetTypeCode()
        {
            // The type code follows the process pointer width: UInt32 on 32-bit processes and
            // UInt64 otherwise.
            return IntPtr.Size == 4 ? TypeCode.UInt32 : TypeCode.UInt64;
        }

        public override ulong AsUInt64()
        {
            // The result is whatever the StackValue built by FromObject yields for the stored
            // pointer.
            return inner.AsUInt64();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override IntPtr AsIntPtr()
        {
            return inner.AsIntPtr();
        }
    }
}
