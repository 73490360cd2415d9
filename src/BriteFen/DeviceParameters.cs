using System.Windows.Forms;

namespace BriteFen
{
	/// <summary>
	/// Window type of ConnectDevice.m_DeviceParameters_wnd; nothing opens it.
	/// </summary>
	public class DeviceParameters : Form
	{
	}
}
