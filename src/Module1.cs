using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Static helpers shared by the device, the test items and the forms.
/// </summary>
public static class Module1
{
	public static bool g_UpdateConfig;

	private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

	public static void ConsoleShow(string p_Text)
	{
		Trace.WriteLine(GetTimeNow(false, 1) + " " + p_Text);
	}

	// Writes a console box on the thread that owns it: the test writes it from its worker thread.
	public static void SetBoxText(RichTextBox p_Box, string p_Text)
	{
		if (p_Box.InvokeRequired && p_Box.IsHandleCreated)
		{
			p_Box.Invoke(new Action<RichTextBox, string>(SetBoxText), p_Box, p_Text);
			return;
		}
		p_Box.Text = p_Text;
		p_Box.Refresh();
	}

	public static void Sleep(uint p_Milliseconds)
	{
		System.Threading.Thread.Sleep((int)p_Milliseconds);
	}

	// Milliseconds since the program started.
	public static int clock()
	{
		return (int)s_Clock.ElapsedMilliseconds;
	}

	public static uint GetTickCount()
	{
		return (uint)Environment.TickCount;
	}

	/// <summary>
	/// Time stamp text for the log: the date first when p_WithDate, milliseconds added when
	/// p_Precision is above 0.
	/// </summary>
	public static string GetTimeNow(bool p_WithDate, int p_Precision)
	{
		string format = p_Precision > 0 ? "HH:mm:ss.fff" : "HH:mm:ss";
		if (p_WithDate)
			format = "yyyy/MM/dd " + format;
		return DateTime.Now.ToString(format, CultureInfo.InvariantCulture);
	}

	// 0: primary screen width, 1: primary screen height.
	public static int GetSystemMetrics(int p_Index)
	{
		if (p_Index == 0)
			return Screen.PrimaryScreen.Bounds.Width;
		if (p_Index == 1)
			return Screen.PrimaryScreen.Bounds.Height;
		return 0;
	}

	/// <summary>
	/// Hex text, with or without "0x", to its value; text that is not hex gives 0.
	/// </summary>
	public static uint HexStr0x2Int(string p_Text)
	{
		uint value;
		string text = (p_Text ?? "").Trim();
		if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			text = text.Substring(2);
		if (!uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
			return 0;
		return value;
	}

	public static bool IsDigital(string p_Text)
	{
		int value;
		return int.TryParse(p_Text, NumberStyles.AllowLeadingSign, CultureInfo.CurrentCulture, out value);
	}

	public static bool IsDouble(string p_Text)
	{
		double value;
		return double.TryParse(p_Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
	}

	// The folder the program runs from.
	public static string GetCurrentPath()
	{
		return AppDomain.CurrentDomain.BaseDirectory;
	}

	public static string AppendCurrentPath(string p_FileName)
	{
		return Path.Combine(GetCurrentPath(), p_FileName);
	}

	public static unsafe void* gcalloc(uint p_Size)
	{
		IntPtr p = Marshal.AllocHGlobal((int)p_Size);
		byte* b = (byte*)p.ToPointer();
		for (uint i = 0; i < p_Size; i++)
			b[i] = 0;
		return b;
	}

	public static unsafe void gfree(void* p_Buffer)
	{
		if (p_Buffer != null)
			Marshal.FreeHGlobal(new IntPtr(p_Buffer));
	}

	// Appends the zero-terminated string to the stream, growing its buffer as needed.
	public static unsafe void AppendCString(NativeStream* p_Stream, sbyte* p_Text)
	{
		int length = 0;
		while (p_Text[length] != 0)
			length++;
		if (p_Stream->m_Length + length + 1 > p_Stream->m_Capacity)
		{
			int capacity = Math.Max(p_Stream->m_Capacity * 2, p_Stream->m_Length + length + 1);
			p_Stream->m_Buffer = p_Stream->m_Buffer == null
				? (byte*)Marshal.AllocHGlobal(capacity).ToPointer()
				: (byte*)Marshal.ReAllocHGlobal(new IntPtr(p_Stream->m_Buffer), new IntPtr(capacity)).ToPointer();
			p_Stream->m_Capacity = capacity;
		}
		for (int i = 0; i < length; i++)
			p_Stream->m_Buffer[p_Stream->m_Length++] = (byte)p_Text[i];
		p_Stream->m_Buffer[p_Stream->m_Length] = 0;
	}

	// The file Decrypt_file writes: the program file's name with ".dec" added.
	public static string Dec_fileName(string p_FileName)
	{
		return p_FileName + ".dec";
	}

	/// <summary>
	/// Decrypts a program file written by TestItem.encrypt_XMLSFile_Crypto into Dec_fileName;
	/// false when the file is missing or is not such a file.
	/// </summary>
	public static bool Decrypt_file(string p_FileName)
	{
		byte[] rgbIV = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef };
		byte[] rgbKey = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
		ConsoleShow("Module1::Decrypt_file()");
		try
		{
			byte[] data = File.ReadAllBytes(p_FileName);
			System.Security.Cryptography.DESCryptoServiceProvider dep = new System.Security.Cryptography.DESCryptoServiceProvider();
			using (System.Security.Cryptography.ICryptoTransform decryptor = dep.CreateDecryptor(rgbIV, rgbKey))
			{
				File.WriteAllBytes(Dec_fileName(p_FileName), decryptor.TransformFinalBlock(data, 0, data.Length));
			}
		}
		catch (Exception e)
		{
			ConsoleShow("Decrypt_file: " + e.Message);
			return false;
		}
		return true;
	}
}

/// <summary>
/// A growing native byte buffer that Module1.AppendCString writes C strings into.
/// </summary>
public unsafe struct NativeStream
{
	public byte* m_Buffer;
	public int m_Length;
	public int m_Capacity;
}
