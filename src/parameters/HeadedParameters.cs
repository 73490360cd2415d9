using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace parameters
{
	public class HeadedParameter
	{
		public string Name;
		public ushort Address;
		public int Size;
		public string Value;

		// The value as a number: "0x" hex, or decimal (negative values keep their bit pattern).
		public uint getUInt()
		{
			string text = (Value ?? "").Trim();
			if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				return Module1.HexStr0x2Int(text);
			long value;
			long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
			return (uint)value;
		}
	}

	/// <summary>
	/// Named parameters of the block. The header lists the controller's parameter map; an XML(S)
	/// configuration file gives values by name (a name outside the map carries its own address
	/// and size):
	///   &lt;Configuration name="..."&gt; &lt;Parameter name="VID" value="0x1A2B" /&gt; ... &lt;/Configuration&gt;
	/// </summary>
	public class HeadedParameters
	{
		private static readonly string[] s_Header =
		{
			"VID", "PID", "X0", "Xn", "Y0", "Yn", "DX", "DY", "", "", "AUTOCAL_GEN_CONF", "", "", "", "",
			"CALIBRATION_A[0]", "CALIBRATION_A[1]", "CALIBRATION_A[2]", "CALIBRATION_A[3]",
			"CALIBRATION_B[0]", "CALIBRATION_B[1]", "CALIBRATION_B[2]", "CALIBRATION_B[3]",
			"SCAN_FREQUENCY", "TOUCH_THRESHOLD", "GAIN", "CONFIG_ID"
		};

		public HeadedParameter[] m_Parameters = new HeadedParameter[0];
		public string m_Name = "";

		// Entries for the whole parameter map, with value 0.
		public void UseHeader()
		{
			List<HeadedParameter> list = new List<HeadedParameter>();
			for (int i = 0; i < s_Header.Length; i++)
			{
				if (s_Header[i].Length > 0)
					list.Add(new HeadedParameter { Name = s_Header[i], Address = (ushort)(Parameters.BASE_ADDRESS + 2 + i), Size = s_Header[i] == "CONFIG_ID" ? 4 : 2, Value = "0" });
			}
			m_Parameters = list.ToArray();
		}

		public int IndexOf(string p_Name)
		{
			return Array.FindIndex(m_Parameters, p => p.Name == p_Name);
		}

		// Sets a named entry to the given address, size and value, adding it when it is not there.
		public void Set(HeadedParameter p_Parameter)
		{
			int index = IndexOf(p_Parameter.Name);
			if (index < 0)
			{
				Array.Resize(ref m_Parameters, m_Parameters.Length + 1);
				index = m_Parameters.Length - 1;
			}
			m_Parameters[index] = new HeadedParameter { Name = p_Parameter.Name, Address = p_Parameter.Address, Size = p_Parameter.Size, Value = p_Parameter.Value };
		}

		/// <summary>
		/// Loads the entries of an XML configuration file; false, with the reason in p_Error, when
		/// it cannot be read or names a parameter that has no address.
		/// </summary>
		public bool Load(string p_FileName, ref string p_Error)
		{
			HeadedParameters header = new HeadedParameters();
			List<HeadedParameter> list = new List<HeadedParameter>();
			header.UseHeader();
			try
			{
				XmlDocument document = new XmlDocument();
				document.Load(p_FileName);
				m_Name = document.DocumentElement.GetAttribute("name");
				foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Parameter"))
				{
					HeadedParameter parameter = new HeadedParameter { Name = element.GetAttribute("name"), Value = element.GetAttribute("value"), Size = 2 };
					int index = header.IndexOf(parameter.Name);
					if (element.HasAttribute("address"))
						parameter.Address = (ushort)Module1.HexStr0x2Int(element.GetAttribute("address"));
					else if (index >= 0)
						parameter.Address = header.m_Parameters[index].Address;
					else
					{
						p_Error = "Parameter " + parameter.Name + " has no address";
						return false;
					}
					if (element.HasAttribute("size"))
						parameter.Size = int.Parse(element.GetAttribute("size"), CultureInfo.InvariantCulture);
					else if (index >= 0)
						parameter.Size = header.m_Parameters[index].Size;
					if (parameter.Address < Parameters.BASE_ADDRESS + 2 || parameter.Address + parameter.Size / 2 > Parameters.BASE_ADDRESS + Parameters.WORD_COUNT)
					{
						p_Error = "Parameter " + parameter.Name + " is outside the parameter block";
						return false;
					}
					list.Add(parameter);
				}
			}
			catch (Exception e)
			{
				p_Error = e.Message;
				return false;
			}
			m_Parameters = list.ToArray();
			return true;
		}
	}
}
