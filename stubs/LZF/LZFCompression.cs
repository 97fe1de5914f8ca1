// A small replacement for the outside LZF compression class (LZFCompression), written from this
// project's callers in src/ (SaveLoad). CompressString compresses the UTF-8 bytes of the text in the
// liblzf format (literal runs and back references within 8 KB) and returns ASCII Base64 text of
// [uncompressed length, 4 bytes little-endian][LZF data]. DecompressString reverses it exactly and
// throws on input that is not such a payload (bad Base64, bad LZF data, wrong length, bad UTF-8).
using System;
using System.Text;

public static class LZFCompression
{
	const int HashLog = 14;
	const int MaxOffset = 1 << 13;
	const int MaxMatch = (1 << 8) + (1 << 3);
	static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);

	public static string CompressString(string text)
	{
		byte[] input = Encoding.UTF8.GetBytes(text);
		byte[] output = new byte[4 + input.Length + input.Length / 32 + 1];
		for (int i = 0; i < 4; i++) output[i] = (byte)(input.Length >> (8 * i));
		int length = Compress(input, output, 4);
		return Convert.ToBase64String(output, 0, length);
	}

	public static string DecompressString(string text)
	{
		byte[] data = Convert.FromBase64String(text);
		if (data.Length < 4) throw new FormatException("LZF: payload too short");
		int length = data[0] | data[1] << 8 | data[2] << 16 | data[3] << 24;
		// One 3-byte back reference yields at most 264 bytes.
		if (length < 0 || length > (long)(data.Length - 4) * 88) throw new FormatException("LZF: bad length");
		return StrictUtf8.GetString(Decompress(data, 4, length));
	}

	static int Hash(byte[] b, int i)
	{
		int v = b[i] << 16 | b[i + 1] << 8 | b[i + 2];
		return (int)(((uint)v * 2654435761u) >> (32 - HashLog));
	}

	static int Compress(byte[] input, byte[] output, int op)
	{
		int n = input.Length;
		var table = new int[1 << HashLog]; // position + 1 of the last place each hash was seen
		int ip = 0, literalStart = 0;
		while (ip + 2 < n)
		{
			int h = Hash(input, ip);
			int reference = table[h] - 1;
			table[h] = ip + 1;
			int offset = ip - reference - 1;
			if (reference < 0 || offset >= MaxOffset || input[reference] != input[ip]
				|| input[reference + 1] != input[ip + 1] || input[reference + 2] != input[ip + 2])
			{
				ip++;
				continue;
			}
			int len = 3, max = Math.Min(n - ip, MaxMatch);
			while (len < max && input[reference + len] == input[ip + len]) len++;
			op = Literals(input, literalStart, ip, output, op);
			int code = len - 2;
			if (code < 7) output[op++] = (byte)(code << 5 | offset >> 8);
			else
			{
				output[op++] = (byte)(7 << 5 | offset >> 8);
				output[op++] = (byte)(code - 7);
			}
			output[op++] = (byte)offset;
			for (int k = ip + 1; k < ip + len && k + 2 < n; k++) table[Hash(input, k)] = k + 1;
			ip += len;
			literalStart = ip;
		}
		return Literals(input, literalStart, n, output, op);
	}

	// Literal runs: a control byte 0..31 (run length - 1) followed by up to 32 bytes.
	static int Literals(byte[] input, int from, int to, byte[] output, int op)
	{
		while (from < to)
		{
			int run = Math.Min(32, to - from);
			output[op++] = (byte)(run - 1);
			Buffer.BlockCopy(input, from, output, op, run);
			op += run;
			from += run;
		}
		return op;
	}

	static byte[] Decompress(byte[] data, int ip, int length)
	{
		var output = new byte[length];
		int op = 0;
		while (ip < data.Length)
		{
			int ctrl = data[ip++];
			if (ctrl < 32)
			{
				int run = ctrl + 1;
				if (ip + run > data.Length || op + run > length) throw new FormatException("LZF: literal run out of range");
				Buffer.BlockCopy(data, ip, output, op, run);
				ip += run;
				op += run;
				continue;
			}
			int len = ctrl >> 5;
			if (len == 7)
			{
				if (ip >= data.Length) throw new FormatException("LZF: truncated data");
				len += data[ip++];
			}
			len += 2;
			if (ip >= data.Length) throw new FormatException("LZF: truncated data");
			int reference = op - ((ctrl & 31) << 8) - data[ip++] - 1;
			if (reference < 0 || op + len > length) throw new FormatException("LZF: back reference out of range");
			for (int k = 0; k < len; k++) output[op++] = output[reference + k];
		}
		if (op != length) throw new FormatException("LZF: length mismatch");
		return output;
	}
}
