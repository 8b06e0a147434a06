using System;
using System.Reflection;

public partial class Arithmetic
{
    /// <summary>
    /// The base of every value on the evaluation stack. A read that a class leaves out is computed
    /// from the members it does have, ending at the value GetRawValue holds.
    /// </summary>
    public abstract class StackValue
    {
        public abstract object GetRawValue();

        public abstract void SetRawValue(object value);

        public abstract StackValue Resolve();

        public abstract NumberBase AsPrimitive();

        public virtual long AsInt64()
        {
            return Convert.ToInt64(GetRawValue());
        }

        public virtual ulong AsUInt64()
        {
            // Reinterprets the bits, so -1 becomes 18446744073709551615.
            return (ulong)AsInt64();
        }

        public virtual int AsInt32()
        {
            return (int)AsInt64();
        }

        public virtual uint AsUInt32()
        {
            return (uint)AsInt32();
        }

        public virtual short AsInt16()
        {
            return (short)AsInt32();
        }

        public virtual ushort AsUInt16()
        {
            return (ushort)AsInt32();
        }

        public virtual sbyte AsSByte()
        {
            return (sbyte)AsInt32();
        }

        public virtual byte AsByte()
        {
            return (byte)AsInt32();
        }

        public virtual char AsChar()
        {
            return (char)AsUInt16();
        }

        public virtual bool AsBoolean()
        {
            return AsInt64() != 0L;
        }

        public virtual double AsDouble()
        {
            object value = GetRawValue();
            // A char has no conversion to double of its own, so it is read as its code unit.
            return value is char ? AsUInt16() : Convert.ToDouble(value);
        }

        public virtual float AsSingle()
        {
            return (float)AsDouble();
        }

        public virtual IntPtr AsIntPtr()
        {
            return (IntPtr)AsInt64();
        }

        public virtual UIntPtr ToUIntPtr()
        {
            return (UIntPtr)AsUInt64();
        }

        public virtual unsafe void* AsPointer()
        {
            return AsIntPtr().ToPointer();
        }

        public virtual Type AsType()
        {
            object value = GetRawValue();
            return value == null ? typeof(object) : value.GetType();
        }

        public virtual TypeCode GetTypeCode()
        {
            return Type.GetTypeCode(AsType());
        }

        /// <summary>
        /// The value read as unsigned; one with no unsigned form of its own returns itself.
        /// </summary>
        public virtual StackValue AsUnsigned()
        {
            return this;
        }

        /// <summary>
        /// Convert.ChangeType is checked, like the overrides. With unsignedSource set, an int32 is
        /// read as its uint bit pattern first.
        /// </summary>
        public virtual object ChangeType(Type targetType, bool unsignedSource)
        {
            object value = unsignedSource && GetTypeCode() == TypeCode.Int32 ? AsUInt32() : GetRawValue();
            return Convert.ChangeType(value, targetType);
        }

        public virtual bool IsTrue()
        {
            return AsBoolean();
        }

        /// <summary>
        /// Sets the field on the object that GetRawValue holds; a boxed struct is changed in place.
        /// </summary>
        public virtual void SetField(FieldInfo field, object value)
        {
            field.SetValue(GetRawValue(), value);
        }
    }

    /// <summary>
    /// A value that arithmetic takes as it is, with no widening first.
    /// </summary>
    public abstract class NumberBase : StackValue
    {
        public override NumberBase AsPrimitive()
        {
            return this;
        }
    }
}
