/*
 * Defines stack values for unmanaged pointers, boxed structs, arrays, forwarding references and
 * fenced reads, as nested classes of Arithmetic. PointerValue arithmetic takes its 32- or 64-bit
 * path from the pointer operand's type code, works on the integer views of both operands, and
 * boxes the result again as a pointer of that operand's type. Resolve makes the copy a value gets
 * when duplicated: StructValue copies the struct's fields into a new box, while ArrayValue and
 * DelegatingValue share the object they hold. BarrierValue adds a full memory fence after each
 * read it overrides and before its write, and refuses to be resolved.
 */
using System;
using System.Reflection;
using System.Threading;

public partial class Arithmetic
{
    public sealed partial class PointerValue : NumberBase
    {
        /// <summary>
        /// Pointer-sized subtraction; the operand whose width is checked is left if it is a
        /// PointerValue, else right, so at least one side must be one or the cast throws
        /// InvalidCastException.
        /// </summary>
        public static unsafe StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            PointerValue operand = left is PointerValue ? (PointerValue)left : (PointerValue)right;
            IntPtr result;
            if (operand.GetTypeCode() == TypeCode.UInt32)
            {
                int value;
                if (isUnsigned)
                {
                    uint first = left.AsUInt32();
                    uint second = right.AsUInt32();
                    // The checked subtraction throws OverflowException when second exceeds first.
                    // Unchecked, 2u - 5u wraps to 4294967293u, and the cast outside the checked
                    // expression turns that into -3.
                    value = (int)(checkOverflow ? checked(first - second) : first - second);
                }
                else
                {
                    int first = left.AsInt32();
                    int second = right.AsInt32();
                    value = checkOverflow ? checked(first - second) : first - second;
                }
                // The IntPtr is built from the signed bit pattern, so a wrapped unsigned result
                // becomes a negative address value here.
                result = new IntPtr(value);
            }
            else
            {
                long value;
                if (isUnsigned)
                {
                    ulong first = left.AsUInt64();
                    ulong second = right.AsUInt64();
                    value = (long)(checkOverflow ? checked(first - second) : first - second);
                }
                else
                {
                    long first = left.AsInt64();
                    long second = right.AsInt64();
                    value = checkOverflow ? checked(first - second) : first - second;
                }
                // On a 32-bit process the IntPtr(long) constructor throws OverflowException when
                // the value does not fit in 32 bits.
                result = new IntPtr(value);
            }
            // Pointer.Box needs a pointer type and throws ArgumentException otherwise. The result
            // keeps the pointer type of whichever operand was chosen above, not the type of the
            // other side.
            object boxed = Pointer.Box(result.ToPointer(), operand.AsType());
            return new PointerValue(boxed, operand.AsType());
        }

        /// <summary>
        /// Null becomes a zero address. The width of the integer value comes from the process
        /// (IntPtr.Size), not from the pointer's type, so the same address gives an IntegerValue on
        /// a 32-bit process and an Int64Value on a 64-bit one.
        /// </summary>
        private static unsafe StackValue FromObject(object value)
        {
            IntPtr pointer = value == null ? IntPtr.Zero : new IntPtr(Pointer.Unbox(value));
            if (IntPtr.Size == 4)
            {
                return new IntegerValue(pointer.ToInt32());
            }
            return new Int64Value(pointer.ToInt64());
        }

        /// <summary>
        /// The integer views forward to the inner value, so arithmetic and comparison read the
        /// address through it rather than through the boxed pointer.
        /// </summary>
        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        /// <summary>
        /// Returns the pointer type the box was created with. Add and Subtract pass it back to
        /// Pointer.Box.
        /// </summary>
        public override Type AsType()
        {
            return boxedType;
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override UIntPtr ToUIntPtr()
        {
            return inner.ToUIntPtr();
        }

        /// <summary>
        /// Mirrors Subtract: the same operand choice, width selection and re-boxing apply, and at
        /// least one side must be a PointerValue or the cast throws InvalidCastException.
        /// </summary>
        public static unsafe StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            PointerValue operand = left is PointerValue ? (PointerValue)left : (PointerValue)right;
            IntPtr result;
            if (operand.GetTypeCode() == TypeCode.UInt32)
            {
                int value;
                if (isUnsigned)
                {
                    uint first = left.AsUInt32();
                    uint second = right.AsUInt32();
                    // With checkOverflow, 0xFFFFFFFFu + 1u throws OverflowException. Without it,
                    // the sum wraps to 0.
                    value = (int)(checkOverflow ? checked(first + second) : first + second);
                }
                else
                {
                    int first = left.AsInt32();
                    int second = right.AsInt32();
                    value = checkOverflow ? checked(first + second) : first + second;
                }
                result = new IntPtr(value);
            }
            else
            {
                long value;
                if (isUnsigned)
                {
                    ulong first = left.AsUInt64();
                    ulong second = right.AsUInt64();
                    value = (long)(checkOverflow ? checked(first + second) : first + second);
                }
                else
                {
                    long first = left.AsInt64();
                    long second = right.AsInt64();
                    value = checkOverflow ? checked(first + second) : first + second;
                }
                result = new IntPtr(value);
            }
            object boxed = Pointer.Box(result.ToPointer(), operand.AsType());
            return new PointerValue(boxed, operand.AsType());
        }

        /// <summary>
        /// The result depends only on whether a boxed object is held, not on the address stored
        /// inside it.
        /// </summary>
        public override bool AsBoolean()
        {
            return boxedValue != null;
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        // Result flags: 1 = less, 2 = equal, 4 = greater.
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
        {
            // As in Add and Subtract, the operand whose width is checked must be a PointerValue
            // on one side or the other.
            PointerValue operand = left is PointerValue ? (PointerValue)left : (PointerValue)right;
            int flags;
            if (operand.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint first = left.AsUInt32();
                    uint second = right.AsUInt32();
                    // Equality is tested first, so the <= test can only mean strictly less. For
                    // example, 3 and 7 give 1, 7 and 7 give 2, and 9 and 7 give 4.
                    flags = first == second ? 2 : (first <= second ? 1 : 4);
                }
                else
                {
                    // Signedness changes the order: 0xFFFFFFFF and 1 give 4 on the unsigned path,
                    // but as -1 and 1 they give 1 here.
                    int first = left.AsInt32();
                    int second = right.AsInt32();
                    flags = first == second ? 2 : (first <= second ? 1 : 4);
                }
            }
            else
            {
                if (isUnsigned)
                {
                    ulong first = left.AsUInt64();
                    ulong second = right.AsUInt64();
                    flags = first == second ? 2 : (first <= second ? 1 : 4);
                }
                else
                {
                    long first = left.AsInt64();
                    long second = right.AsInt64();
                    flags = first == second ? 2 : (first <= second ? 1 : 4);
                }
            }
            return new IntegerValue(flags);
        }

        public override object ChangeType(Type targetType, bool unsignedSource)
        {
            return inner.ChangeType(targetType, unsignedSource);
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        /// <summary>
        /// Pointer.Unbox throws ArgumentException if the held object is not a boxed pointer.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            return Pointer.Unbox(boxedValue);
        }

        /// <summary>
        /// The copy wraps the same boxed object and pointer type.
        /// </summary>
        public override StackValue Resolve()
        {
            return new PointerValue(boxedValue, boxedType);
        }
    }

    public sealed partial class StructValue : NumberBase
    {
        /// <summary>
        /// Holds a boxed value type or null, as SetRawValue enforces.
        /// </summary>
        private object target;

        public StructValue(object target)
        {
            this.target = target;
        }

        public override void SetRawValue(object value)
        {
            // Null is accepted and clears the value. Any object that is not a boxed struct is
            // rejected.
            if (value != null && !(value is ValueType))
            {
                throw new ArgumentException();
            }
            target = value;
        }

        /// <summary>
        /// The new instance starts as the type's default, and each instance field, public or not,
        /// is copied across. The copy is therefore a separate box, and later changes to it do not
        /// reach the original. Reference-typed fields still point to the same objects. A null
        /// target resolves to a StructValue holding null.
        /// </summary>
        public override StackValue Resolve()
        {
            object copy = null;
            if (target != null)
            {
                Type type = target.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                copy = Activator.CreateInstance(type);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    field.SetValue(copy, field.GetValue(target));
                }
            }
            return new StructValue(copy);
        }

        public override object GetRawValue()
        {
            return target;
        }

        /// <summary>
        /// Reports ValueType whatever struct is held, so callers cannot learn the concrete type
        /// from this.
        /// </summary>
        public override Type AsType()
        {
            return typeof(ValueType);
        }
    }

    public sealed partial class ArrayValue : NumberBase
    {
        private Array array;

        public ArrayValue(Array array)
        {
            this.array = array;
        }

        public override object GetRawValue()
        {
            return array;
        }

        public override bool AsBoolean()
        {
            return array != null;
        }

        /// <summary>
        /// The cast throws InvalidCastException for any non-array object. Null is accepted.
        /// </summary>
        public override void SetRawValue(object value)
        {
            array = (Array)value;
        }

        /// <summary>
        /// Shares the same array, so writes to its elements through the copy show up through the
        /// original too. StructValue.Resolve copies instead.
        /// </summary>
        public override StackValue Resolve()
        {
            return new ArrayValue(array);
        }
    }

    public abstract class MemberAccessor : NumberBase
    {
        /// <summary>
        /// Every derived accessor counts as true, whatever it refers to.
        /// </summary>
        public override bool IsTrue()
        {
            return true;
        }
    }

    public sealed partial class DelegatingValue : MemberAccessor
    {
        /// <summary>
        /// Every read and write below forwards to this value, so this class adds no storage of its
        /// own.
        /// </summary>
        private StackValue source;

        public DelegatingValue(StackValue source)
        {
            this.source = source;
        }

        public override Type AsType()
        {
            return source.AsType();
        }

        public override object GetRawValue()
        {
            return source.GetRawValue();
        }

        public override void SetField(FieldInfo field, object value)
        {
            source.SetField(field, value);
        }

        /// <summary>
        /// True whenever a source was supplied, whatever that source holds.
        /// </summary>
        public override bool AsBoolean()
        {
            return source != null;
        }

        public override void SetRawValue(object value)
        {
            source.SetRawValue(value);
        }

        /// <summary>
        /// The new wrapper forwards to the same source, so writes made through either one reach the
        /// same target.
        /// </summary>
        public override StackValue Resolve()
        {
            return new DelegatingValue(source);
        }
    }

    public sealed partial class BarrierValue : NumberBase
    {
        private StackValue source;

        public BarrierValue(StackValue source)
        {
            this.source = source;
        }

        /// <summary>
        /// Returns itself so that later primitive reads still pass through the fenced overrides
        /// below.
        /// </summary>
        public override NumberBase AsPrimitive()
        {
            return this;
        }

        public override long AsInt64()
        {
            // The value is read first and the full fence follows, so later memory accesses on this
            // thread cannot move ahead of this read.
            long value = source.AsInt64();
            Thread.MemoryBarrier();
            return value;
        }

        public override uint AsUInt32()
        {
            uint value = source.AsUInt32();
            Thread.MemoryBarrier();
            return value;
        }

        public override float AsSingle()
        {
            float value = source.AsSingle();
            Thread.MemoryBarrier();
            return value;
        }

        public override object GetRawValue()
        {
            object value = source.GetRawValue();
            Thread.MemoryBarrier();
            return value;
        }

        public override ulong AsUInt64()
        {
            ulong value = source.AsUInt64();
            Thread.MemoryBarrier();
            return value;
        }

        public override void SetRawValue(object value)
        {
            // Here the fence comes before the store, so earlier memory accesses finish before the
            // new value is written.
            Thread.MemoryBarrier();
            source.SetRawValue(value);
        }

        public override double AsDouble()
        {
            double value = source.AsDouble();
            Thread.MemoryBarrier();
            return value;
        }

        public override bool AsBoolean()
        {
            bool value = source.AsBoolean();
            Thread.MemoryBarrier();
            return value;
        }

        public override ushort AsUInt16()
        {
            ushort value = source.AsUInt16();
            Thread.MemoryBarrier();
            return value;
        }

        public override StackValue Resolve()
        {
            // A fenced value cannot be duplicated, so any attempt to resolve one throws.
            throw new InvalidOperationException();
        }

        public override bool IsTrue()
        {
            // Unlike the reads above, this forwards without a fence.
            return source.IsTrue();
        }

        public override short AsInt16()
        {
            short value = source.AsInt16();
            Thread.MemoryBarrier();
            return value;
        }
    }
}
