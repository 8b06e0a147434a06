/*
 * Runs one operation of each value kind and prints the result: int32, int64 and double arithmetic,
 * a pointer moved by an offset, and a checked narrowing expected to fail. Each operation takes the
 * two operands, then a checked flag and an unsigned flag.
 */
using System;
using System.Reflection;

public static class Program
{
    public static unsafe void Main()
    {
        Arithmetic.StackValue sum = Arithmetic.IntegerValue.Subtract(new Arithmetic.IntegerValue(7), new Arithmetic.IntegerValue(10), false, false);
        Console.WriteLine("int32 7 - 10 = " + sum.AsInt32());

        Arithmetic.StackValue product = Arithmetic.Int64Value.Multiply(new Arithmetic.Int64Value(1L << 40), new Arithmetic.Int64Value(3), true, false);
        Console.WriteLine("int64 2^40 * 3 = " + product.AsInt64());

        Arithmetic.StackValue quotient = Arithmetic.DoubleValue.Divide(new Arithmetic.DoubleValue(1.0), new Arithmetic.DoubleValue(8.0), false);
        Console.WriteLine("double 1 / 8 = " + quotient.AsDouble());

        // The address is only boxed as an int* and used as a number.
        Arithmetic.StackValue pointer = new Arithmetic.PointerValue(Pointer.Box((void*)0x1000, typeof(int*)), typeof(int*));
        Arithmetic.StackValue moved = Arithmetic.PointerValue.Add(pointer, new Arithmetic.Int64Value(16), false, false);
        Console.WriteLine("pointer 0x1000 + 16 = 0x" + ((ulong)moved.AsPointer()).ToString("X") + " as " + moved.AsType());

        try
        {
            // 300 does not fit in a byte, so the checked conversion throws rather than wrapping to
            // 44.
            new Arithmetic.Int64Value(300).ChangeType(typeof(byte), false);
        }
        catch (OverflowException)
        {
            Console.WriteLine("checked int64 300 to byte throws OverflowException");
        }
    }
}
