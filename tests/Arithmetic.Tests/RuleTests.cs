/*
 * Checks the edge rules of the stack-value operations with xUnit: overflow under the checked flag,
 * zero divisors, the unsigned reading of bits, shift-count masking, NaN ordering, checked
 * conversions, and what SetRawValue and Resolve refuse. Most facts assert an exception type; the
 * rest pin the value the same input gives in the other mode. Pointer operands come from
 * JobTests.PointerAt.
 */
using System;
using Xunit;
using static Arithmetic;

public class RuleTests
{
    [Fact]
    public void CheckedOverflowThrows()
    {
        // int.MaxValue * 2 leaves the int32 range under the checked flag.
        Assert.Throws<OverflowException>(() => IntegerValue.Multiply(new IntegerValue(int.MaxValue), new IntegerValue(2), true, false));
        // Unsigned, 1 - 2 goes below zero, which checked arithmetic refuses.
        Assert.Throws<OverflowException>(() => IntegerValue.Subtract(new IntegerValue(1), new IntegerValue(2), true, true));
        Assert.Throws<OverflowException>(() => Int64Value.Add(new Int64Value(long.MaxValue), new Int64Value(1), true, false));
        // Unsigned, -1 is ulong.MaxValue, so doubling it overflows.
        Assert.Throws<OverflowException>(() => Int64Value.Multiply(new Int64Value(-1), new Int64Value(2), true, true));
        // Address 1 minus 2 goes below zero unsigned; unchecked it wraps to -1.
        Assert.Throws<OverflowException>(() => PointerValue.Subtract(JobTests.PointerAt(1), new Int64Value(2), true, true));
        // Unchecked, the same operations wrap.
        Assert.Equal(-2, IntegerValue.Multiply(new IntegerValue(int.MaxValue), new IntegerValue(2), false, false).AsInt32());
        Assert.Equal(-1L, PointerValue.Subtract(JobTests.PointerAt(1), new Int64Value(2), false, true).AsInt64());
    }

    [Fact]
    public void ZeroDivisors()
    {
        // Integer division by zero throws whether signed or unsigned, while floating division
        // gives infinity or NaN.
        Assert.Throws<DivideByZeroException>(() => IntegerValue.Divide(new IntegerValue(1), new IntegerValue(0), false));
        Assert.Throws<DivideByZeroException>(() => IntegerValue.Remainder(new IntegerValue(1), new IntegerValue(0), true));
        Assert.Throws<DivideByZeroException>(() => Int64Value.Divide(new Int64Value(1), new Int64Value(0), true));
        Assert.Throws<DivideByZeroException>(() => Int64Value.Remainder(new Int64Value(1), new Int64Value(0), false));
        Assert.Equal(double.PositiveInfinity, DoubleValue.Divide(new DoubleValue(1), new DoubleValue(0), false).AsDouble());
        Assert.True(float.IsNaN(SingleValue.Divide(new SingleValue(0), new SingleValue(0), true).AsSingle()));
    }

    [Fact]
    public void UnsignedFormsReadTheBitPattern()
    {
        Assert.Equal(4, Int64Value.Compare(new Int64Value(-1), new Int64Value(0), true).AsInt32());
        // ulong.MaxValue is odd, so its remainder by 2 is 1, where signed -1 % 2 is -1.
        Assert.Equal(1, Int64Value.Remainder(new Int64Value(-1), new Int64Value(2), true).AsInt64());
    }

    [Fact]
    public void ShiftCountIsMasked()
    {
        // The count keeps only its low 6 bits: 65 becomes 1, -1 becomes 63, and 64 becomes 0,
        // leaving -8 unchanged.
        Assert.Equal(2L, Int64Value.ShiftLeft(new Int64Value(1), new IntegerValue(65)).AsInt64());
        Assert.Equal(long.MinValue, Int64Value.ShiftLeft(new Int64Value(1), new IntegerValue(-1)).AsInt64());
        Assert.Equal(-8L, Int64Value.ShiftRight(new Int64Value(-8), new IntegerValue(64), true).AsInt64());
    }

    [Fact]
    public void NaNComparesAsLess()
    {
        // NaN compares as less, 1, whichever side it stands on and whatever the flag.
        Assert.Equal(1, DoubleValue.Compare(new DoubleValue(double.NaN), new DoubleValue(1), false).AsInt32());
        Assert.Equal(1, DoubleValue.Compare(new DoubleValue(1), new DoubleValue(double.NaN), true).AsInt32());
        Assert.Equal(1, SingleValue.Compare(new SingleValue(1), new SingleValue(float.NaN), false).AsInt32());
    }

    [Fact]
    public void ChangeTypeIsChecked()
    {
        Assert.Throws<OverflowException>(() => new Int64Value(300).ChangeType(typeof(byte), false));
        // Read unsigned, -1 is ulong.MaxValue, which does not fit a long.
        Assert.Throws<OverflowException>(() => new Int64Value(-1).ChangeType(typeof(long), true));
        // Read signed, -1 cannot become a ulong.
        Assert.Throws<OverflowException>(() => new Int64Value(-1).ChangeType(typeof(ulong), false));
        // The inner casts stand inside checked(...) too, so both of these throw.
        Assert.Throws<OverflowException>(() => new Int64Value(0x1_0000_0005).ChangeType(typeof(ushort), true));
        Assert.Throws<OverflowException>(() => new SingleValue(-1).ChangeType(typeof(sbyte), true));
        // 256 is one past byte.MaxValue.
        Assert.Throws<OverflowException>(() => new SingleValue(256).ChangeType(typeof(byte), false));
        Assert.Throws<OverflowException>(() => new IntegerValue(-1).ChangeType(typeof(uint), false));
        // With the flag off, the address -1 is negative and cannot become a ulong.
        Assert.Throws<OverflowException>(() => JobTests.PointerAt(-1).ChangeType(typeof(ulong), false));
        // Conversions between integer and floating types are refused with ArgumentException, in
        // both directions.
        Assert.Throws<ArgumentException>(() => new Int64Value(1).ChangeType(typeof(float), false));
        Assert.Throws<ArgumentException>(() => new SingleValue(1).ChangeType(typeof(long), false));
    }

    [Fact]
    public void SetRawValueRefusesWhatItCannotHold()
    {
        // A StructValue takes no plain object, an ArrayValue no string, and the numeric kinds
        // refuse values outside their range.
        Assert.Throws<ArgumentException>(() => new StructValue(null).SetRawValue(new object()));
        Assert.Throws<InvalidCastException>(() => new ArrayValue(null).SetRawValue("text"));
        Assert.Throws<OverflowException>(() => new ByteValue(0).SetRawValue(300));
        Assert.Throws<OverflowException>(() => new IntegerValue(0).SetRawValue(long.MaxValue));
    }

    [Fact]
    public void BarrierCannotBeCopied()
    {
        // A barrier has no copy to give, so Resolve throws.
        Assert.Throws<InvalidOperationException>(() => new BarrierValue(new IntegerValue(1)).Resolve());
    }
}
