using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Analytics
{
	/// <summary>
	/// A wrapper class around a BinaryWriter
	/// that lets you write primitive C# types (such as int, float, double, and string)
	/// in binary to the stream.
	/// </summary>
	internal class ReportStreamWriter
	{
		private BinaryWriter writer;

		public ReportStreamWriter(Stream stream)
		{
			writer = new BinaryWriter(stream);
		}

		/// <summary>
		/// Closes the underlying stream, and clears all resources.
		/// </summary>
		public void Close()
		{
			// Closing the BinaryWriter also closes the stream passed to the constructor.
			writer.Close();
		}

		/// <summary>
		/// Writes a signed byte (1 byte) to the stream
		/// </summary>
		/// <param name="value">The value to write to the stream.</param>
		public void Write(sbyte value)
		{
			// A single byte needs no byte-order handling.
			writer.Write(value);
		}

		/// <summary>
		/// Writes a boolean to the stream.
		/// </summary>
		/// <param name="value">The value to write to the stream.</param>
		public void Write(bool value)
		{
			// A bool is one byte, so reversing it has no effect. It is written as 1 or 0.
			writer.Write(SwapBytes(System.BitConverter.GetBytes(value), System.BitConverter.IsLittleEndian));
		}

		/// <summary>
		/// Writes an unsigned 16-bit integer to the stream.
		/// </summary>
		/// <param name="value">The value to write to the stream.</param>
		public void Write(ushort value)
		{
			// Example: 258 is written as 01 02.
			writer.Write(SwapBytes(System.BitConverter.GetBytes(value), System.BitConverter.IsLittleEndian));
		}

		/// <summary>
		/// Writes a signed 32-bit integer to the stream.
		/// </summary>
		/// <param name="value">The value to write to the stream.</param>
		public void Write(int value)
		{
			writer.Write(SwapBytes(System.BitConverter.GetBytes(value), System.BitConverter.IsLittleEndian));
		}

		/// <summary>
		/// Writes a signed 32-bit float (single-precision Float) to the stream.
		/// </summary>
		/// <param name="value">The value to write to the stream.</param>
		public void Write(float value)
		{
			writer.Write(SwapBytes(System.BitConverter.GetBytes(value), System.BitConverter.IsLittleEndian));
		}

		/// <summary>
		/// Writes a signed 64-bit integer to the stream.
		/// </summary>
		/// <param name="value">The value to write to the stream.</param>
		public void Write(long value)
		{
			writer.Write(SwapBytes(System.BitConverter.GetBytes(value), System.BitConverter.IsLittleEndian));
		}

		/// <summary>
		/// Writes a signed 64-bit float (double-precision Float) to the stream.
		/// </summary>
		/// <param name="value">The value to write to the stream.</param>
		public void Write(double value)
		{
			writer.Write(SwapBytes(System.BitConverter.GetBytes(value), System.BitConverter.IsLittleEndian));
		}

		/// <summary>
		/// The primitive string represents the following format:
		/// Unsigned 2 byte integer (short) that denotes the amount of bytes to write to the stream as UTF8
		/// The contents of the string in the bytes of UTF-8
		/// </summary>
		/// <param name="value">The string to write to the stream.</param>
		public void Write(string value)
		{
			UTF8Encoding encoding = new UTF8Encoding();

			// Null writes only a zero length, which the reader turns back into null.
			if (value == null)
			{
				Write((ushort)0);
				return;
			}

			byte[] bytes = encoding.GetBytes(value);

			// length of string
			Write((ushort)bytes.Length);

			// The contents of the string in UTF
			writer.Write(bytes);
		}

		/// <summary>
		/// The primitive DateTime represents the following format:
		/// Signed 64-bit integer that represents the number of milliseconds since the UNIX epoch (January 1st, 1970) for the dateTime.
		/// </summary>
		/// <param name="dateTime">The DateTime to write to the stream.</param>
		public void WriteDateTime(System.DateTime dateTime)
		{
			// A Kind of Unspecified is treated as local time by ToUniversalTime.
			System.DateTime universalTime = dateTime.ToUniversalTime();
			System.DateTime epoch = new System.DateTime(1970, 1, 1);
			System.TimeSpan elapsed = universalTime.Subtract(epoch);

			// The cast truncates fractional milliseconds; for example, 1500.7 ms is written as
			// 1500.
			long milliseconds = (long) elapsed.TotalMilliseconds;
			Write(milliseconds);
		}

		/// <summary>
		/// Writes a serializable object to the stream. The serializable object can be
		/// null. A boolean written first marks whether the object is non-null and follows
		/// in the stream.
		/// </summary>
		/// <typeparam name="T">The serializable type.</typeparam>
		/// <param name="item">The object to write to the stream.</param>
		public void WriteObject<T>(T item) where T : IReportSerializable
		{
			// write a boolean that says whether the object follows or not
			Write(!Equals(item, null));

			if (!Equals(item, null))
				item.WriteToStream(this);
		}

		/// <summary>
		/// Writes a set of serializable objects to the stream: the count of objects followed
		/// by each object in the list.
		/// </summary>
		/// <typeparam name="T">The serializable type.</typeparam>
		/// <param name="items">The objects to write to the stream.</param>
		public void WriteList<T>(List<T> items) where T : IReportSerializable
		{
			// The list must not be null and must hold at most 65535 items. No per-item flag is
			// written, so a null item throws.
			Write((ushort)items.Count);

			foreach (T item in items)
				item.WriteToStream(this);
		}

		/// <summary>
		/// If the system is little endian, byte ordering is reversed, as values in the stream
		/// are stored in big endian byte order.
		/// </summary>
		/// <param name="bytes">The bytes to order.</param>
		/// <param name="reverse">Whether to reverse the bytes.</param>
		/// <returns>The ordered bytes.</returns>
		private byte[] SwapBytes(byte[] bytes, bool reverse)
		{
			if (reverse)
				System.Array.Reverse(bytes);

			return bytes;
		}
	}
}
