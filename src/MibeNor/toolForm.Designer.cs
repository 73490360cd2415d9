using System.Windows.Forms;
namespace MibeNor {
	partial class toolForm : Form {
	}
}
