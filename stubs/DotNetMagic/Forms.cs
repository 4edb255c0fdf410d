// Stand-in for Crownwood.DotNetMagic.Forms.DotNetMagicForm of the DotNetMagic UI library,
// written from the calls TiProgApp makes.
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Forms
{
	// A form that carries the visual style of its DotNetMagic controls.
	public class DotNetMagicForm : Form
	{
		private VisualStyle m_style = VisualStyle.IDE2005;

		public DotNetMagicForm()
		{
		}

		public VisualStyle Style
		{
			get { return m_style; }
			set
			{
				m_style = value;
				Invalidate();
			}
		}
	}
}
