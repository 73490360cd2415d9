using System.Windows.Forms;
namespace MibeNor {
	partial class ProductForm : Form {
	}
}
