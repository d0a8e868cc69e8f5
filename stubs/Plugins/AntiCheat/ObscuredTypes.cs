// Stand-in for Anti-Cheat Toolkit's obscured types: values kept XOR'ed with a per-value key, converting to and from their plain types.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    using System;
    using UnityEngine;

    /// <summary>Hands out the crypto keys; the sequence restarts with each host so runs repeat.</summary>
    internal static class ObscuredKeys
    {
        /// <summary>
        /// Keys come from a fixed sequence that starts at a constant seed and restarts on each
        /// engine reset, so a repeated run hands out the same keys; the toolkit picks random keys
        /// instead.
        /// </summary>
        private static uint s_seed = 0x2545F491u;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () => s_seed = 0x2545F491u;
        }

        internal static int NextInt()
        {
            s_seed = s_seed * 1664525u + 1013904223u;
            return (int)(s_seed >> 1) | 1;
        }

        internal static long NextLong()
        {
            return ((long)NextInt() << 32) ^ (uint)NextInt();
        }
    }

    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        private int m_cryptoKey;
        private int m_hiddenValue;

        private ObscuredInt(int _value)
        {
            m_cryptoKey = ObscuredKeys.NextInt();
            m_hiddenValue = _value ^ m_cryptoKey;
        }

        /// <summary>
        /// Reading the value here runs no cheat check, unlike the toolkit, whose obscured types can
        /// report tampered values to its ObscuredCheatingDetector.
        /// </summary>
        private int Value => m_hiddenValue ^ m_cryptoKey;

        public void ApplyNewCryptoKey()
        {
            this = new ObscuredInt(Value);
        }

        /// <summary>
        /// This stub takes the next key from the fixed sequence, exactly as ApplyNewCryptoKey does;
        /// the toolkit picks a random key here.
        /// </summary>
        public void RandomizeCryptoKey()
        {
            ApplyNewCryptoKey();
        }

        public static implicit operator ObscuredInt(int _value) => new ObscuredInt(_value);
        public static implicit operator int(ObscuredInt _value) => _value.Value;
        public static ObscuredInt operator ++(ObscuredInt _value) => new ObscuredInt(_value.Value + 1);
        public static ObscuredInt operator --(ObscuredInt _value) => new ObscuredInt(_value.Value - 1);

        public bool Equals(ObscuredInt _other) => Value == _other.Value;
        public override bool Equals(object _other) => _other is ObscuredInt o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    [Serializable]
    public struct ObscuredLong : IEquatable<ObscuredLong>
    {
        private long m_cryptoKey;
        private long m_hiddenValue;

        private ObscuredLong(long _value)
        {
            m_cryptoKey = ObscuredKeys.NextLong();
            m_hiddenValue = _value ^ m_cryptoKey;
        }

        private long Value => m_hiddenValue ^ m_cryptoKey;

        public void ApplyNewCryptoKey()
        {
            this = new ObscuredLong(Value);
        }

        public static implicit operator ObscuredLong(long _value) => new ObscuredLong(_value);
        public static implicit operator long(ObscuredLong _value) => _value.Value;

        public bool Equals(ObscuredLong _other) => Value == _other.Value;
        public override bool Equals(object _other) => _other is ObscuredLong o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>
    {
        private int m_cryptoKey;
        private int m_hiddenValue;

        private ObscuredFloat(float _value)
        {
            m_cryptoKey = ObscuredKeys.NextInt();
            m_hiddenValue = BitConverter.SingleToInt32Bits(_value) ^ m_cryptoKey;
        }

        private float Value => BitConverter.Int32BitsToSingle(m_hiddenValue ^ m_cryptoKey);

        public void ApplyNewCryptoKey()
        {
            this = new ObscuredFloat(Value);
        }

        public static implicit operator ObscuredFloat(float _value) => new ObscuredFloat(_value);
        public static implicit operator float(ObscuredFloat _value) => _value.Value;

        public bool Equals(ObscuredFloat _other) => Value.Equals(_other.Value);
        public override bool Equals(object _other) => _other is ObscuredFloat o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    [Serializable]
    public struct ObscuredDouble : IEquatable<ObscuredDouble>
    {
        private long m_cryptoKey;
        private long m_hiddenValue;

        private ObscuredDouble(double _value)
        {
            m_cryptoKey = ObscuredKeys.NextLong();
            m_hiddenValue = BitConverter.DoubleToInt64Bits(_value) ^ m_cryptoKey;
        }

        private double Value => BitConverter.Int64BitsToDouble(m_hiddenValue ^ m_cryptoKey);

        public void ApplyNewCryptoKey()
        {
            this = new ObscuredDouble(Value);
        }

        public static implicit operator ObscuredDouble(double _value) => new ObscuredDouble(_value);
        public static implicit operator double(ObscuredDouble _value) => _value.Value;

        public bool Equals(ObscuredDouble _other) => Value.Equals(_other.Value);
        public override bool Equals(object _other) => _other is ObscuredDouble o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        private int m_cryptoKey;
        private int m_hiddenValue;

        private ObscuredBool(bool _value)
        {
            m_cryptoKey = ObscuredKeys.NextInt();
            m_hiddenValue = (_value ? 1 : 0) ^ m_cryptoKey;
        }

        private bool Value => (m_hiddenValue ^ m_cryptoKey) != 0;

        public void ApplyNewCryptoKey()
        {
            this = new ObscuredBool(Value);
        }

        public static implicit operator ObscuredBool(bool _value) => new ObscuredBool(_value);
        public static implicit operator bool(ObscuredBool _value) => _value.Value;

        public bool Equals(ObscuredBool _other) => Value == _other.Value;
        public override bool Equals(object _other) => _other is ObscuredBool o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    /// <summary>A reference type like the toolkit's: null converts to null, == compares the values.</summary>
    [Serializable]
    public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        private char m_cryptoKey;
        private char[] m_hiddenValue;

        private ObscuredString(string _value)
        {
            Hide(_value);
        }

        private string Value
        {
            get
            {
                char[] plain = new char[m_hiddenValue.Length];
                for (int i = 0; i < plain.Length; i++)
                {
                    plain[i] = (char)(m_hiddenValue[i] ^ m_cryptoKey);
                }
                return new string(plain);
            }
        }

        private void Hide(string _value)
        {
            m_cryptoKey = (char)(ObscuredKeys.NextInt() & 0xFFFF | 1);
            m_hiddenValue = new char[_value.Length];
            for (int i = 0; i < _value.Length; i++)
            {
                m_hiddenValue[i] = (char)(_value[i] ^ m_cryptoKey);
            }
        }

        public void ApplyNewCryptoKey()
        {
            Hide(Value);
        }

        public static implicit operator ObscuredString(string _value) => _value == null ? null : new ObscuredString(_value);
        public static implicit operator string(ObscuredString _value) => ReferenceEquals(_value, null) ? null : _value.Value;

        public static bool operator ==(ObscuredString _a, ObscuredString _b)
        {
            if (ReferenceEquals(_a, null) || ReferenceEquals(_b, null))
            {
                return ReferenceEquals(_a, _b);
            }
            return _a.Value == _b.Value;
        }

        public static bool operator !=(ObscuredString _a, ObscuredString _b) => !(_a == _b);

        public bool Equals(ObscuredString _other) => this == _other;
        public override bool Equals(object _other) => _other is ObscuredString o && this == o;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }
}
