/*
 * Declares small interfaces a coder can implement to report progress as input and output sizes,
 * accept properties by ID or as raw bytes, and write its own properties to a stream.
 */
using System;
using System.IO;

#pragma warning disable
namespace SevenZip
{
	public interface ICodeProgress
	{
		void SetProgress(Int64 inSize, Int64 outSize);
	};

	public interface ISetCoderProperties
	{
		void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
	};

	public interface ISetDecoderProperties
	{
		void SetDecoderProperties(byte[] properties);
	}

	public interface IWriteCoderProperties
	{
		void WriteCoderProperties(Stream outStream);
	}
}
