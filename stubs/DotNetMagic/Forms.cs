// Stand-in for Crownwood.DotNetMagic.Forms.DotNetMagicForm of the DotNetMagic UI library,
// written from the calls TiProgApp makes.
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Forms
{
	// A form that carries the visual style of its DotNetMagic controls.
	public class DotNetMagicForm : Form
	{
		public DotNetMagicForm()
		{
		}

		// The style the form's DotNetMagic controls are drawn in.
		public VisualStyle Style { get; set; }
	}
}
