// Stand-in for BepInEx's acceptable values (BepInEx.Configuration.AcceptableValueBase and
// AcceptableValueRange<T>): limits a setting's value, a range clamps it.
using System;
using System.Globalization;

namespace BepInEx.Configuration;

public abstract class AcceptableValueBase
{
    public Type ValueType { get; }

    protected AcceptableValueBase(Type valueType) => ValueType = valueType;

    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public T MinValue { get; }
    public T MaxValue { get; }

    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
    {
        if (minValue == null || maxValue == null) throw new ArgumentNullException(minValue == null ? nameof(minValue) : nameof(maxValue));
        // Equal bounds pass here and give a one-value range; BepInEx rejects them, requiring
        // minValue to be lower than maxValue.
        if (minValue.CompareTo(maxValue) > 0) throw new ArgumentException("minValue is larger than maxValue");
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public override object Clamp(object value)
    {
        if (MinValue.CompareTo(value) > 0) return MinValue;
        if (MaxValue.CompareTo(value) < 0) return MaxValue;
        return value;
    }


    public override string ToDescriptionString() =>
        string.Format(CultureInfo.InvariantCulture, "# Acceptable value range: From {0} to {1}", MinValue, MaxValue);
}
