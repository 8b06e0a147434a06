public partial class Arithmetic {
    public sealed partial class IntegerValue : NumberBase {
        /// <summary>
        /// Backing value for the 32-bit integer. SetRawValue overwrites it, so an instance can
        /// change after it is built.
        /// </summary>
        private int intValue;

        public IntegerValue(int value) {
            intValue = value;
        }

        public override double AsDouble() {
            return intValue;
        }

        /// <summary>
        /// Returns a new IntegerValue holding the current value, so a later SetRawValue on either
        /// object does not affect the other.
        /// </summary>
        public override StackValue Resolve() {
            return new IntegerValue(intValue);
        }

        public override System.IntPtr AsIntPtr() {
            return new System.IntPtr(intValue);
        }

        /// <summary>
        /// Any nonzero value counts as true, negative values included.
        /// </summary>
        public override bool AsBoolean() {
            return intValue != 0;
        }

        /// <summary>
        /// Operands are read through AsUInt32/AsInt32, so any StackValue can be passed and is
        /// narrowed by its own conversion. A zero divisor throws DivideByZeroException on both
        /// paths. For -1 % 3, the unsigned path computes 4294967295 % 3 = 0, while the signed path
        /// gives -1.
        /// </summary>
        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned) {
            if (isUnsigned) {
                uint dividend = left.AsUInt32();
                uint divisor = right.AsUInt32();
                // The uint result is reinterpreted as int bits for storage. The unsigned meaning
                // is kept only by reading it back through AsUInt32.
                return new IntegerValue((int)(dividend % divisor));
            }

            int signedDividend = left.AsInt32();
            int signedDivisor = right.AsInt32();
            return new IntegerValue(signedDividend % signedDivisor);
        }

        public override System.Type AsType() {
            return typeof(int);
        }

        public override int AsInt32() {
            return intValue;
        }

        /// <summary>
        /// The unchecked cast reinterprets bits rather than sign-extending, so -1 becomes a UIntPtr
        /// of 0xFFFFFFFF on every platform.
        /// </summary>
        public override System.UIntPtr ToUIntPtr() {
            return new System.UIntPtr((uint)intValue);
        }

        /// <summary>
        /// Keeps only the low 8 bits. For example, 200 becomes -56 here, and 300 becomes 44 in
        /// AsByte.
        /// </summary>
        public override sbyte AsSByte() {
            return (sbyte)intValue;
        }

        public override byte AsByte() {
            return (byte)intValue;
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for values outside the int range and rounds
        /// fractional numbers to the nearest even integer.
        /// </summary>
        public override void SetRawValue(object value) {
            intValue = System.Convert.ToInt32(value);
        }

        public override long AsInt64() {
            return intValue;
        }

        public override System.TypeCode GetTypeCode() {
            return System.TypeCode.Int32;
        }

        public override object GetRawValue() {
            return intValue;
        }

        /// <summary>
        /// In an unchecked context, negating int.MinValue wraps back to int.MinValue.
        /// </summary>
        public static StackValue Negate(StackValue operand) {
            return new IntegerValue(-operand.AsInt32());
        }

        /// <summary>
        /// When checkOverflow is set, only the multiplication is checked, against the uint or int
        /// range. On the unsigned path the following (int) cast lies outside checked and just
        /// reinterprets bits. For example, 70000u * 70000u throws OverflowException, while
        /// 3000000000u * 1u is stored as -1294967296.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
            int product;

            if (isUnsigned) {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                product = checkOverflow ? (int)checked(leftValue * rightValue) : (int)(leftValue * rightValue);
            } else {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
            }

            return new IntegerValue(product);
        }

        /// <summary>
        /// Or, and, xor and not produce the same bits whether the operands are signed or unsigned,
        /// so these methods take no isUnsigned flag.
        /// </summary>
        public static StackValue BitwiseOr(StackValue left, StackValue right) {
            int leftValue = left.AsInt32();
            int rightValue = right.AsInt32();
            return new IntegerValue(leftValue | rightValue);
        }

        /// <summary>
        /// On the unsigned path with checking, 1u - 2u throws OverflowException. Without checking
        /// it wraps to 0xFFFFFFFF, which is stored as -1.
        /// </summary>
        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
            int difference;

            if (isUnsigned) {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                difference = checkOverflow ? (int)checked(leftValue - rightValue) : (int)(leftValue - rightValue);
            } else {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
            }

            return new IntegerValue(difference);
        }

        /// <summary>
        /// Division takes no overflow flag, and a zero divisor throws. With unsigned operands, -2 /
        /// 2 is read as 4294967294 / 2 = 2147483647.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned) {
            int quotient;

            if (isUnsigned) {
                uint dividend = left.AsUInt32();
                uint divisor = right.AsUInt32();
                quotient = (int)(dividend / divisor);
            } else {
                int dividend = left.AsInt32();
                int divisor = right.AsInt32();
                quotient = dividend / divisor;
            }

            return new IntegerValue(quotient);
        }

        /// <summary>
        /// Reinterprets the stored bits, which is how the unsigned paths above read an
        /// IntegerValue.
        /// </summary>
        public override uint AsUInt32() {
            return (uint)intValue;
        }

        public static StackValue BitwiseNot(StackValue operand) {
            return new IntegerValue(~operand.AsInt32());
        }
    }

    public sealed partial class Int64Value : NumberBase {
        /// <summary>
        /// Backing value for the 64-bit integer. SetRawValue overwrites it in place.
        /// </summary>
        private long longValue;

        public Int64Value(long value) {
            longValue = value;
        }

        public override void SetRawValue(object value) {
            longValue = System.Convert.ToInt64(value);
        }

        /// <summary>
        /// Keeps the low 32 bits. For example, 0x100000005 becomes 5.
        /// </summary>
        public override int AsInt32() {
            return (int)longValue;
        }

        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned) {
            long quotient;

            if (isUnsigned) {
                ulong dividend = left.AsUInt64();
                ulong divisor = right.AsUInt64();
                quotient = (long)(dividend / divisor);
            } else {
                long dividend = left.AsInt64();
                long divisor = right.AsInt64();
                quotient = dividend / divisor;
            }

            return new Int64Value(quotient);
        }

        /// <summary>
        /// Keeps the low 16 bits as a UTF-16 code unit.
        /// </summary>
        public override char AsChar() {
            return (char)longValue;
        }

        public override System.IntPtr AsIntPtr() {
            // On a 32-bit process, new IntPtr(long) throws for values outside the int range.
            // Truncating first makes large values wrap instead.
            if (System.IntPtr.Size == 4) {
                return new System.IntPtr((int)longValue);
            }

            return new System.IntPtr(longValue);
        }

        public override double AsDouble() {
            return longValue;
        }

        // Result flags: 1 = less, 2 = equal, 4 = greater.
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned) {
            // Exactly one flag is set. The result is an IntegerValue, not an Int64Value.
            int flags;

            if (isUnsigned) {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();

                if (leftValue == rightValue) {
                    flags = 2;
                } else if (leftValue <= rightValue) {
                    flags = 1;
                } else {
                    flags = 4;
                }
            } else {
                // The same bits can order differently by path: -1 against 1 gives flags 1 here,
                // but 4 on the unsigned path, where -1 reads as 18446744073709551615.
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();

                if (leftValue == rightValue) {
                    flags = 2;
                } else if (leftValue <= rightValue) {
                    flags = 1;
                } else {
                    flags = 4;
                }
            }

            return new IntegerValue(flags);
        }

        public override byte AsByte() {
            return (byte)longValue;
        }

        public override sbyte AsSByte() {
            return (sbyte)longValue;
        }

        public override StackValue Resolve() {
            return new Int64Value(longValue);
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
            long difference;

            if (isUnsigned) {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                // A checked unsigned subtraction throws when the right operand is larger. An
                // unchecked one wraps, and the result is stored as a signed long.
                difference = checkOverflow ? (long)checked(leftValue - rightValue) : (long)(leftValue - rightValue);
            } else {
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();
                difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
            }

            return new Int64Value(difference);
        }

        public override ulong AsUInt64() {
            return (ulong)longValue;
        }

        public static StackValue BitwiseNot(StackValue operand) {
            return new Int64Value(~operand.AsInt64());
        }

        /// <summary>
        /// Operands are read through AsInt64, so an IntegerValue operand is widened by its own
        /// conversion before the bits are combined.
        /// </summary>
        public static StackValue BitwiseXor(StackValue left, StackValue right) {
            long leftValue = left.AsInt64();
            long rightValue = right.AsInt64();
            return new Int64Value(leftValue ^ rightValue);
        }

        public static StackValue BitwiseAnd(StackValue left, StackValue right) {
            long leftValue = left.AsInt64();
            long rightValue = right.AsInt64();
            return new Int64Value(leftValue & rightValue);
        }

        public override System.UIntPtr ToUIntPtr() {
            // Same reason as AsIntPtr: on 32-bit, only the low 32 bits are kept, so an
            // out-of-range value does not make the UIntPtr constructor throw.
            if (System.UIntPtr.Size == 4) {
                return new System.UIntPtr((ulong)(uint)longValue);
            }

            return new System.UIntPtr((ulong)longValue);
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException on both paths. The unsigned remainder is
        /// reinterpreted as long for storage.
        /// </summary>
        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned) {
            if (isUnsigned) {
                ulong dividend = left.AsUInt64();
                ulong divisor = right.AsUInt64();
                return new Int64Value((long)(dividend % divisor));
            }

            long signedDividend = left.AsInt64();
            long signedDivisor = right.AsInt64();
            return new Int64Value(signedDividend % signedDivisor);
        }

        /// <summary>
        /// Reinterprets the bits as unsigned, so -1 becomes 18446744073709551615.
        /// </summary>
        public override StackValue AsUnsigned() {
            return new UInt64Value((ulong)longValue);
        }

        /// <summary>
        /// float has a 24-bit significand, so magnitudes above 16777216 may round. AsDouble loses
        /// precision only above 2^53.
        /// </summary>
        public override float AsSingle() {
            return longValue;
        }

        public static StackValue BitwiseOr(StackValue left, StackValue right) {
            long leftValue = left.AsInt64();
            long rightValue = right.AsInt64();
            return new Int64Value(leftValue | rightValue);
        }

        public override short AsInt16() {
            return (short)longValue;
        }

        public override ushort AsUInt16() {
            return (ushort)longValue;
        }

        /// <summary>
        /// When checkOverflow is set, only the addition itself is checked, against the ulong or
        /// long range. The unsigned sum is then reinterpreted as long.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
            long sum;

            if (isUnsigned) {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                sum = checkOverflow ? (long)checked(leftValue + rightValue) : (long)(leftValue + rightValue);
            } else {
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();
                sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
            }

            return new Int64Value(sum);
        }

        public override System.TypeCode GetTypeCode() {
            return System.TypeCode.Int64;
        }

        /// <summary>
        /// The count is masked to its low 6 bits, the same masking C# applies to long shifts. A
        /// count of 65 therefore shifts by 1, and a negative count such as -1 shifts by 63.
        /// </summary>
        public static StackValue ShiftLeft(StackValue value, StackValue shiftAmount) {
            long operand = value.AsInt64();
            int count = shiftAmount.AsInt32();
            return new Int64Value(operand << (count & 63));
        }

        /// <summary>
        /// Mirrors IntegerValue.Multiply at 64 bits. The overflow check covers the multiplication
        /// only, not the cast back to long.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
            long product;

            if (isUnsigned) {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                product = checkOverflow ? (long)checked(leftValue * rightValue) : (long)(leftValue * rightValue);
            } else {
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();
                product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
            }

            return new Int64Value(product);
        }

        /// <summary>
        /// Goes through AsIntPtr, so the 32-bit truncation there also applies to the pointer.
        /// </summary>
        public override unsafe void* AsPointer() {
            return AsIntPtr().ToPointer();
        }

        public override long AsInt64() {
            return longValue;
        }

        /// <summary>
        /// Keeps the low 32 bits unchanged, which is how IntegerValue's unsigned arithmetic reads
        /// an Int64Value operand.
        /// </summary>
        public override uint AsUInt32() {
            return (uint)longValue;
        }
    }
}
