/*
 * Checks the stack-value classes one xUnit fact at a time: each fact builds values, runs a static
 * operation on them and reads the result back through an As method. Binary operations take the
 * left and right operands, then a checked flag and an unsigned flag. Divide, Remainder, ShiftRight
 * and Compare take a single flag, which for integers selects the unsigned reading. Compare encodes
 * less as 1, equal as 2 and greater as 4. Facts share no state; PointerAt and Pair are helpers,
 * and RuleTests also builds its pointers through PointerAt.
 */
using System;
using System.Reflection;
using Xunit;
using static Arithmetic;

/// <summary>
/// The tests set the public First by reflection and read the private second through Second, to see
/// that a copy carried the field it did not change.
/// </summary>
public struct Pair
{
    public int First;
    private long second;

    public long Second
    {
        get { return second; }
    }

    public Pair(int first, long second)
    {
        First = first;
        this.second = second;
    }
}

public class JobTests
{
    /// <summary>
    /// Boxes a raw address as an int* so pointer tests can start from any number, even -1; the
    /// address is used only as a number.
    /// </summary>
    public static unsafe PointerValue PointerAt(long address)
    {
        return new PointerValue(Pointer.Box((void*)address, typeof(int*)), typeof(int*));
    }

    [Fact]
    public void Int32Arithmetic()
    {
        // Checked signed 7 - 10 gives -3 with no overflow.
        Assert.Equal(-3, IntegerValue.Subtract(new IntegerValue(7), new IntegerValue(10), true, false).AsInt32());
        // Unchecked unsigned 1 - 2 wraps to 0xFFFFFFFF, which reads back as -1.
        Assert.Equal(-1, IntegerValue.Subtract(new IntegerValue(1), new IntegerValue(2), false, true).AsInt32());
        // Checked unsigned 2^30 * 2 = 2^31 fits in a uint, so nothing is raised, and the bits read
        // as int.MinValue.
        Assert.Equal(int.MinValue, IntegerValue.Multiply(new IntegerValue(1 << 30), new IntegerValue(2), true, true).AsInt32());
        // Signed division truncates toward zero: -7 / 2 is -3, not -4.
        Assert.Equal(-3, IntegerValue.Divide(new IntegerValue(-7), new IntegerValue(2), false).AsInt32());
        // Unsigned, -1 is 4294967295; halved it is 2147483647, int.MaxValue.
        Assert.Equal(int.MaxValue, IntegerValue.Divide(new IntegerValue(-1), new IntegerValue(2), true).AsInt32());
        // The remainder takes the dividend's sign: -7 % 3 is -1.
        Assert.Equal(-1, IntegerValue.Remainder(new IntegerValue(-7), new IntegerValue(3), false).AsInt32());
        // Unsigned, 4294967295 is 3 * 1431655765, so the remainder is 0.
        Assert.Equal(0, IntegerValue.Remainder(new IntegerValue(-1), new IntegerValue(3), true).AsInt32());
        Assert.Equal(-5, IntegerValue.Negate(new IntegerValue(5)).AsInt32());
        Assert.Equal(7, IntegerValue.BitwiseOr(new IntegerValue(5), new IntegerValue(3)).AsInt32());
        Assert.Equal(-1, IntegerValue.BitwiseNot(new IntegerValue(0)).AsInt32());
        // Small storage values widen to int32 first: sbyte -2 sign-extends, byte 200 zero-extends.
        StackValue product = IntegerValue.Multiply(new SByteValue(-2).AsPrimitive(), new ByteValue(200).AsPrimitive(), true, false);
        Assert.Equal(-400, product.AsInt32());
    }

    [Fact]
    public void Int64Arithmetic()
    {
        Int64Value big = new Int64Value(1L << 40);
        Assert.Equal((1L << 40) + 3, Int64Value.Add(big, new Int64Value(3), true, false).AsInt64());
        // Unsigned, 0x7FFFFFFFFFFFFFFF + 0x8000000000000000 is all ones, which fits, so the
        // checked add passes and reads as -1.
        Assert.Equal(-1L, Int64Value.Add(new Int64Value(long.MaxValue), new Int64Value(long.MinValue), true, true).AsInt64());
        Assert.Equal((1L << 40) - 3, Int64Value.Subtract(big, new Int64Value(3), true, true).AsInt64());
        Assert.Equal(3L << 40, Int64Value.Multiply(big, new Int64Value(3), true, false).AsInt64());
        Assert.Equal(-3L, Int64Value.Divide(new Int64Value(-7), new Int64Value(2), false).AsInt64());
        // Unsigned, -1 is ulong.MaxValue; halved it is long.MaxValue.
        Assert.Equal(long.MaxValue, Int64Value.Divide(new Int64Value(-1), new Int64Value(2), true).AsInt64());
        Assert.Equal(-1L, Int64Value.Remainder(new Int64Value(-7), new Int64Value(3), false).AsInt64());
        // long.MinValue has no positive counterpart, so negation wraps back to itself with no
        // exception.
        Assert.Equal(long.MinValue, Int64Value.Negate(new Int64Value(long.MinValue)).AsInt64());
        Assert.Equal(2L, Int64Value.BitwiseAnd(new Int64Value(6), new Int64Value(3)).AsInt64());
        Assert.Equal(7L, Int64Value.BitwiseOr(new Int64Value(6), new Int64Value(3)).AsInt64());
        Assert.Equal(5L, Int64Value.BitwiseXor(new Int64Value(6), new Int64Value(3)).AsInt64());
        Assert.Equal(-1L, Int64Value.BitwiseNot(new Int64Value(0)).AsInt64());
        // The shift count is an int32 value while the shifted value stays int64.
        Assert.Equal(8L, Int64Value.ShiftLeft(new Int64Value(1), new IntegerValue(3)).AsInt64());
        // The signed shift copies the sign bit: -8 >> 1 is -4.
        Assert.Equal(-4L, Int64Value.ShiftRight(new Int64Value(-8), new IntegerValue(1), false).AsInt64());
        // The unsigned shift fills with zero, so 0xFFFFFFFFFFFFFFF8 becomes 0x7FFFFFFFFFFFFFFC.
        Assert.Equal(0x7FFFFFFFFFFFFFFCL, Int64Value.ShiftRight(new Int64Value(-8), new IntegerValue(1), true).AsInt64());
        // -1 < 0 signed, so Compare returns 1; equal operands give 2.
        Assert.Equal(1, Int64Value.Compare(new Int64Value(-1), new Int64Value(0), false).AsInt32());
        Assert.Equal(2, Int64Value.Compare(new Int64Value(5), new Int64Value(5), true).AsInt32());
        // A uint64 widens to int64 with the same bits.
        Assert.Equal(0L, Int64Value.Add(new UInt64Value(ulong.MaxValue).AsPrimitive(), new Int64Value(1), false, false).AsInt64());
    }

    [Fact]
    public void DoubleArithmetic()
    {
        // The unsigned form reads an int64 as its unsigned bits.
        Assert.Equal(1.8446744073709552E+19, DoubleValue.Add(new Int64Value(-1), new DoubleValue(0), false, true).AsDouble());
        // Without the unsigned flag the int64 -1 is read as -1.0.
        Assert.Equal(-1.0, DoubleValue.Add(new Int64Value(-1), new DoubleValue(0), false, false).AsDouble());
        Assert.Equal(3.5, DoubleValue.Subtract(new DoubleValue(5.5), new DoubleValue(2), false, true).AsDouble());
        // An int32 operand is taken as a number with the double, so 1.5 * 4 is 6.0.
        Assert.Equal(6.0, DoubleValue.Multiply(new DoubleValue(1.5), new IntegerValue(4), true, false).AsDouble());
        Assert.Equal(0.125, DoubleValue.Divide(new DoubleValue(1), new DoubleValue(8), false).AsDouble());
        Assert.Equal(-2.5, DoubleValue.Negate(new DoubleValue(2.5)).AsDouble());
        // 5.5 > 2 gives 4.
        Assert.Equal(4, DoubleValue.Compare(new DoubleValue(5.5), new DoubleValue(2), false).AsInt32());
        Assert.Equal(2, DoubleValue.Compare(new DoubleValue(3), new DoubleValue(3), true).AsInt32());
    }

    [Fact]
    public void SingleArithmetic()
    {
        // Unsigned, int64 -1 becomes 2^64, which as a float rounds to 1.8446744E+19.
        Assert.Equal(1.8446744E+19f, SingleValue.Add(new Int64Value(-1), new SingleValue(0), false, true).AsSingle());
        Assert.Equal(3.5f, SingleValue.Add(new IntegerValue(3), new SingleValue(0.5f), true, false).AsSingle());
        Assert.Equal(-0.5f, SingleValue.Subtract(new SingleValue(1), new SingleValue(1.5f), false, true).AsSingle());
        Assert.Equal(6f, SingleValue.Multiply(new SingleValue(1.5f), new SingleValue(4), false, true).AsSingle());
        Assert.Equal(0.25f, SingleValue.Divide(new SingleValue(1), new SingleValue(4), false).AsSingle());
        Assert.Equal(-2f, SingleValue.Negate(new SingleValue(2)).AsSingle());
        Assert.Equal(4, SingleValue.Compare(new SingleValue(2), new SingleValue(1), false).AsInt32());
        Assert.Equal(2, SingleValue.Compare(new SingleValue(2), new SingleValue(2), true).AsInt32());
    }

    [Fact]
    public unsafe void PointerArithmetic()
    {
        PointerValue start = PointerAt(0x1000);
        StackValue moved = PointerValue.Add(start, new Int64Value(0x10), false, false);
        // Adding an integer keeps the pointer's type, int*, on the result.
        Assert.Equal(typeof(int*), moved.AsType());
        // The offset is added in bytes, not scaled by the size of an int: 0x1000 + 0x10 = 0x1010.
        Assert.Equal(0x1010L, (long)moved.AsPointer());
        Assert.Equal(0x1010L, moved.AsInt64());
        // The pointer may stand on either side.
        Assert.Equal(0x1020L, PointerValue.Add(new Int64Value(0x10), moved, true, true).AsInt64());
        // Two pointers subtract to their byte distance, 0x10, and the result still reports int*.
        StackValue distance = PointerValue.Subtract(moved, start, true, false);
        Assert.Equal(0x10L, distance.AsInt64());
        Assert.Equal(typeof(int*), distance.AsType());
        // 0x1000 < 0x1010 gives 1.
        Assert.Equal(1, PointerValue.Compare(start, moved, false).AsInt32());
        // An int64 and a pointer compare by address value; 0x1010 equals moved, giving 2.
        Assert.Equal(2, PointerValue.Compare(new Int64Value(0x1010), moved, true).AsInt32());
        // Unsigned, address -1 is the largest value, so it is greater than 0x1000 and gives 4.
        Assert.Equal(4, PointerValue.Compare(PointerAt(-1), start, true).AsInt32());
    }

    [Fact]
    public void ReferenceComparison()
    {
        object item = new object();
        // The same reference on both sides compares equal, as do two nulls.
        Assert.Equal(2, BoxedObject.Compare(new BoxedObject(item), new BoxedObject(item)).AsInt32());
        Assert.Equal(2, BoxedObject.Compare(new BoxedObject(null), new BoxedObject(null)).AsInt32());
        // A non-null reference is greater than null, and null is less than one.
        Assert.Equal(4, BoxedObject.Compare(new BoxedObject(item), new BoxedObject(null)).AsInt32());
        Assert.Equal(1, BoxedObject.Compare(new BoxedObject(null), new BoxedObject(item)).AsInt32());
        // Two distinct objects are not equal; the result is 1, the same code as less.
        Assert.Equal(1, BoxedObject.Compare(new BoxedObject(item), new BoxedObject(new object())).AsInt32());
    }

    [Fact]
    public void Conversions()
    {
        // Narrowing keeps the low 32 bits: 0x1_0000_0001 reads as 1.
        Assert.Equal(1, new Int64Value(0x1_0000_0001).AsInt32());
        Assert.Equal(18446744073709551615UL, new IntegerValue(-1).AsUInt64());
        // uint.MaxValue reads as int -1 by its bits, but as int64 4294967295 by zero extension.
        Assert.Equal(-1, new UInt32Value(uint.MaxValue).AsInt32());
        Assert.Equal(4294967295L, new UInt32Value(uint.MaxValue).AsInt64());
        // 200 - 256 = -56.
        Assert.Equal(-56, new ByteValue(200).AsSByte());
        Assert.Equal('A', new CharValue('A').AsChar());
        // A double goes to char by truncation: 65.7 becomes 65, which is 'A'.
        Assert.Equal('A', new DoubleValue(65.7).AsChar());
        // To an integer, a double truncates toward zero: -2.9 gives -2.
        Assert.Equal(-2L, new DoubleValue(-2.9).AsInt64());
        Assert.Equal(65.0, new CharValue('A').AsDouble());
        // AsPrimitive widens storage kinds to what arithmetic works on: a uint64 becomes an
        // Int64Value with the same bits, an int16 or a bool an IntegerValue.
        Assert.Equal(-1L, Assert.IsType<Int64Value>(new UInt64Value(ulong.MaxValue).AsPrimitive()).AsInt64());
        Assert.Equal(-1, Assert.IsType<IntegerValue>(new Int16Value(-1).AsPrimitive()).AsInt32());
        Assert.Equal(1, Assert.IsType<IntegerValue>(new BoolValue(true).AsPrimitive()).AsInt32());
        DoubleValue number = new DoubleValue(1);
        // A DoubleValue is already primitive and hands back the same instance.
        Assert.Same(number, number.AsPrimitive());

        Assert.Equal((byte)200, new Int64Value(200).ChangeType(typeof(byte), false));
        // With the unsigned flag, int64 -1 is read as ulong.MaxValue before converting.
        Assert.Equal(ulong.MaxValue, new Int64Value(-1).ChangeType(typeof(ulong), true));
        Assert.Equal(new IntPtr(-5), new Int64Value(-5).ChangeType(typeof(IntPtr), false));
        // Likewise, an int32 -1 is read as uint.MaxValue.
        Assert.Equal(uint.MaxValue, new IntegerValue(-1).ChangeType(typeof(uint), true));
        // A single converts by truncation: 255.9 gives 255, which fits a byte.
        Assert.Equal((byte)255, new SingleValue(255.9f).ChangeType(typeof(byte), false));
        // A pointer converts by its address.
        Assert.Equal(0x1000, PointerAt(0x1000).ChangeType(typeof(int), false));
    }

    [Fact]
    public unsafe void StoringAndCopying()
    {
        IntegerValue original = new IntegerValue(1);
        // Resolve on an integer gives an independent copy, so writing 2.5 into it leaves the
        // original at 1 while the copy reads 2.
        StackValue copy = original.Resolve();
        copy.SetRawValue(2.5);
        Assert.Equal(1, original.AsInt32());
        Assert.Equal(2, copy.AsInt32());

        PointerValue pointer = PointerAt(0x10);
        // SetRawValue on a pointer takes a boxed pointer and replaces the address.
        pointer.SetRawValue(Pointer.Box((void*)0x20, typeof(int*)));
        Assert.Equal(0x20L, pointer.AsInt64());

        StructValue holder = new StructValue(new Pair(1, 7));
        // Resolve copies the struct: the change to First shows only in the copy, and Second, still
        // 7, shows the private field came along.
        StackValue structCopy = holder.Resolve();
        structCopy.SetField(typeof(Pair).GetField("First"), 9);
        Assert.Equal(1, ((Pair)holder.GetRawValue()).First);
        Assert.Equal(9, ((Pair)structCopy.GetRawValue()).First);
        Assert.Equal(7L, ((Pair)structCopy.GetRawValue()).Second);

        int[] items = { 1, 2 };
        // An array is not copied; Resolve hands back the same array instance.
        Assert.Same(items, new ArrayValue(items).Resolve().GetRawValue());
    }

    [Fact]
    public void Indirection()
    {
        IntegerValue target = new IntegerValue(5);
        // A DelegatingValue reads through to its target, including the target's type.
        DelegatingValue reference = new DelegatingValue(target);
        Assert.Equal(5, reference.AsInt32());
        Assert.Equal(typeof(int), reference.AsType());
        // A write through Resolve reaches the target, so target itself becomes 8.
        reference.Resolve().SetRawValue(8);
        Assert.Equal(8, target.AsInt32());

        StructValue holder = new StructValue(new Pair(1, 0));
        // SetField through the accessor changes the struct held by holder, not a copy.
        new DelegatingValue(holder).SetField(typeof(Pair).GetField("First"), 3);
        Assert.Equal(3, ((Pair)holder.GetRawValue()).First);

        // A barrier forwards writes and reads to its source; RuleTests shows it cannot be
        // resolved.
        BarrierValue barrier = new BarrierValue(target);
        barrier.SetRawValue(11);
        Assert.Equal(11, target.AsInt32());
        Assert.Equal(11, barrier.AsInt32());
        Assert.Equal(11.0, barrier.AsDouble());
    }

    [Fact]
    public void TruthTests()
    {
        // A null string is false; any non-null string, even an empty one, is true.
        Assert.False(new StringConstant(null).AsBoolean());
        Assert.True(new StringConstant("").AsBoolean());
        // NaN is not zero and counts as true, while -0.0f equals zero and is false.
        Assert.True(new DoubleValue(double.NaN).AsBoolean());
        Assert.False(new SingleValue(-0f).IsTrue());
        Assert.True(new IntegerValue(-1).IsTrue());
        Assert.False(new Int64Value(0).AsBoolean());
        Assert.False(new BoolValue(false).AsBoolean());
        // 2^32 has none of its low 32 bits set yet is true, so all 64 bits are tested.
        Assert.True(new UInt64Value(1UL << 32).IsTrue());
        Assert.True(new BoxedObject(new object()).AsBoolean());
        // A null array is false, but a pointer at address 0 is true.
        Assert.False(new ArrayValue(null).AsBoolean());
        Assert.True(PointerAt(0).AsBoolean());
        // An accessor is true whatever it holds; a barrier passes the test on to its source.
        Assert.True(new DelegatingValue(new IntegerValue(0)).IsTrue());
        Assert.False(new BarrierValue(new IntegerValue(0)).IsTrue());
        Assert.False(new BarrierValue(new IntegerValue(0)).AsBoolean());
    }
}
