// A small replacement for the outside library Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes),
// written from this project's callers in src/. ObscuredInt and ObscuredULong keep their value XOR-ed
// with a key held by each instance, so a memory scanner does not see the plain number.
// SetNewCryptoKey changes the key for values made afterwards; existing values still read correctly.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		static int cryptoKey = 444444;

		readonly int currentKey;
		readonly int hiddenValue;

		ObscuredInt(int value)
		{
			currentKey = cryptoKey;
			hiddenValue = value ^ currentKey;
		}

		public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }

		int Decrypt() { return hiddenValue ^ currentKey; }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.Decrypt(); }
		public static ObscuredInt operator ++(ObscuredInt input) { return new ObscuredInt(input.Decrypt() + 1); }

		public override string ToString() { return Decrypt().ToString(); }
	}

	public struct ObscuredULong : IFormattable
	{
		static ulong cryptoKey = 444442;

		readonly ulong currentKey;
		readonly ulong hiddenValue;

		ObscuredULong(ulong value)
		{
			currentKey = cryptoKey;
			hiddenValue = value ^ currentKey;
		}

		ulong Decrypt() { return hiddenValue ^ currentKey; }

		public static implicit operator ObscuredULong(ulong value) { return new ObscuredULong(value); }
		public static implicit operator ulong(ObscuredULong value) { return value.Decrypt(); }

		public override string ToString() { return Decrypt().ToString(); }
		public string ToString(string format, IFormatProvider provider) { return Decrypt().ToString(format, provider); }
	}
}
