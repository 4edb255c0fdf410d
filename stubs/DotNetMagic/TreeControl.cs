// Stand-in for Crownwood.DotNetMagic.Controls.TreeControl, Node, NodeCollection and
// DefaultCollectionVC of the DotNetMagic UI library, written from the calls TiProgApp makes.
// A drawn tree: root nodes as group headers (Office2003 style), expand glyphs, check boxes and
// radio nodes, icons or images, tooltips, and collection view controllers that may reserve
// edges around a collection and paint behind its nodes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Controls
{
	/// <summary>
	/// Changes to nodes, collections, styles, size or font call NodesChanged, which recomputes the
	/// layout and repaints. Layout walks expanded collections depth-first and stores each node's
	/// rectangle and each collection's bounds. It also keeps a flat list of shown nodes, which
	/// mouse hit tests and arrow-key moves read. When the content is taller than the client area,
	/// layout runs a second time at a narrower width for the scroll bar. Painting shifts the
	/// drawing by the scroll value and follows the same walk, calling each collection's view
	/// controller before and after its nodes.
	/// </summary>
	public enum TreeControlStyles
	{
		Office2003
	}

	public enum VerticalGranularity
	{
		SmallGranularity
	}

	public enum ClickExpandAction
	{
		None,
		ExpandOnMouseDown
	}

	public enum SelectMode
	{
		Normal
	}

	public enum NodeCheckStates
	{
		None,
		TwoStateCheck,
		Radio
	}

	public enum CheckState
	{
		Unchecked,
		Checked
	}

	// Measures and paints a node collection. The default reserves no edges and paints nothing
	// besides the nodes, which the tree draws between the pre-draw and the post-draw call.
	public class DefaultCollectionVC
	{
		internal static readonly DefaultCollectionVC Default = new DefaultCollectionVC();

		// Space kept around the collection's nodes.
		public virtual Edges MeasureEdges(TreeControl tc, NodeCollection nc, Graphics g)
		{
			return new Edges();
		}

		// Lets the collection change its horizontal extent (ncBounds) before its nodes are placed.
		public virtual void AdjustBeforeDrawing(TreeControl tc, NodeCollection nc, ref Rectangle ncBounds)
		{
		}

		// Called before (preDraw) and after the collection's nodes are drawn; nc.Bounds is set.
		public virtual void Draw(TreeControl tc, NodeCollection nc, Graphics g, Rectangle clipRectangle, bool preDraw)
		{
		}
	}

	// The child nodes of a tree control or of a node.
	public class NodeCollection
	{
		internal readonly List<Node> List = new List<Node>();
		internal readonly TreeControl OwnerTree;
		internal readonly Node OwnerNode;
		private DefaultCollectionVC m_vc;
		internal Rectangle BoundsValue;

		internal NodeCollection(TreeControl ownerTree, Node ownerNode)
		{
			OwnerTree = ownerTree;
			OwnerNode = ownerNode;
		}

		public void Add(Node node)
		{
			if (node.Collection != null)
				node.Collection.List.Remove(node);
			node.Collection = this;
			List.Add(node);
			Changed();
		}

		public void AddRange(params Node[] nodes)
		{
			foreach (Node node in nodes)
				Add(node);
		}

		// The view controller that measures and paints this collection.
		public DefaultCollectionVC VC
		{
			get { return m_vc ?? DefaultCollectionVC.Default; }
			set { m_vc = value; Changed(); }
		}

		// Area of the collection (edges included) in the tree's drawing, as last laid out.
		public Rectangle Bounds
		{
			get { return BoundsValue; }
		}

		internal TreeControl Tree
		{
			get { return OwnerTree ?? (OwnerNode != null ? OwnerNode.Tree : null); }
		}

		internal void Changed()
		{
			Tree?.NodesChanged();
		}
	}

	// A tree node.
	public class Node
	{
		private readonly NodeCollection m_nodes;
		private string m_text = "";
		private Icon m_icon;
		private Image m_image;
		private NodeCheckStates m_checkStates = NodeCheckStates.None;
		private CheckState m_checkState = CheckState.Unchecked;
		internal NodeCollection Collection;
		internal bool Expanded;
		internal Rectangle BoundsValue;

		public Node()
		{
			m_nodes = new NodeCollection(null, this);
		}

		public Node(string text)
			: this()
		{
			Text = text;
		}

		public object Key { get; set; }

		public string Tooltip { get; set; }

		public string Text
		{
			get { return m_text; }
			set { m_text = value ?? ""; Changed(); }
		}

		public Icon Icon
		{
			get { return m_icon; }
			set { m_icon = value; Changed(); }
		}

		public Image Image
		{
			get { return m_image; }
			set { m_image = value; Changed(); }
		}

		public NodeCollection Nodes
		{
			get { return m_nodes; }
		}

		// The node owning this one, null for a root node.
		public Node Parent
		{
			get { return Collection != null ? Collection.OwnerNode : null; }
		}

		// Whether the node shows a check box (TwoStateCheck) or a radio button (Radio).
		public NodeCheckStates CheckStates
		{
			get { return m_checkStates; }
			set { m_checkStates = value; Changed(); }
		}

		public CheckState CheckState
		{
			get { return m_checkState; }
		}

		// Checking a radio node unchecks its checked radio siblings; every node whose state changes
		// raises CheckStateChanged.
		public bool Checked
		{
			get { return m_checkState == CheckState.Checked; }
			set
			{
				if (value && m_checkStates == NodeCheckStates.Radio && Collection != null)
				{
					foreach (Node sibling in Collection.List.ToArray())
					{
						if (sibling != this && sibling.m_checkStates == NodeCheckStates.Radio)
							sibling.SetCheckState(CheckState.Unchecked);
					}
				}
				SetCheckState(value ? CheckState.Checked : CheckState.Unchecked);
			}
		}

		public event EventHandler CheckStateChanged;

		public void Expand()
		{
			TreeControl tree = Tree;
			if (tree != null)
				tree.SetExpanded(this, true);
			else
				Expanded = true;
		}

		internal TreeControl Tree
		{
			get { return Collection != null ? Collection.Tree : null; }
		}

		private void SetCheckState(CheckState state)
		{
			if (m_checkState == state)
				return;
			m_checkState = state;
			Changed();
			CheckStateChanged?.Invoke(this, EventArgs.Empty);
		}

		private void Changed()
		{
			Tree?.NodesChanged();
		}
	}

	// A drawn tree of nodes. With the Office2003 style the root nodes are group headers that
	// expand on a click; other nodes expand with their +/- glyph (or the keyboard).
	public class TreeControl : Control
	{
		private const int GlyphWidth = 16;
		private const int Indent = 16;
		private readonly NodeCollection m_nodes;
		private readonly VScrollBar m_scrollBar = new VScrollBar();
		private readonly ToolTip m_toolTip = new ToolTip();
		private readonly List<Node> m_shown = new List<Node>();
		private Node m_selected;
		private Node m_tipNode;
		private bool m_groups;
		private DateTime m_lastClickTime = DateTime.MinValue;
		private Point m_lastClickPoint;

		public TreeControl()
		{
			m_nodes = new NodeCollection(this, null);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			TabStop = true;
			Size = new Size(200, 300);
			m_scrollBar.Dock = DockStyle.Right;
			m_scrollBar.Visible = false;
			m_scrollBar.ValueChanged += delegate { Invalidate(); };
			Controls.Add(m_scrollBar);
			GroupClickExpand = ClickExpandAction.ExpandOnMouseDown;
			DoubleClickExpand = ClickExpandAction.ExpandOnMouseDown;
			SelectedBackColor = Color.LightSteelBlue;
			SelectedNoFocusBackColor = SystemColors.ControlLight;
		}

		public NodeCollection Nodes
		{
			get { return m_nodes; }
		}

		public Node SelectedNode
		{
			get { return m_selected; }
		}

		public VerticalGranularity VerticalGranularity { get; set; }

		// What a mouse press on a group header does.
		public ClickExpandAction GroupClickExpand { get; set; }

		// Expanding a group collapses the other groups.
		public bool GroupAutoCollapse { get; set; }

		// The expanded group takes the free height: the groups after it sit at the bottom.
		public bool GroupAutoAllocate { get; set; }

		public SelectMode SelectMode { get; set; }

		public Color SelectedBackColor { get; set; }

		public Color SelectedNoFocusBackColor { get; set; }

		// Kept for the designer; node texts are not edited in place.
		public bool AutoEdit { get; set; }

		// What a double click does to the node's expansion (the DoubleClick event is raised either way).
		public ClickExpandAction DoubleClickExpand { get; set; }

		public void SetTreeControlStyle(TreeControlStyles style)
		{
			m_groups = style == TreeControlStyles.Office2003;
			NodesChanged();
		}

		// The first node, in the whole tree, whose Key equals key; null when there is none.
		public Node GetNodeFromKey(object key)
		{
			return Find(m_nodes, key);
		}

		private static Node Find(NodeCollection nc, object key)
		{
			foreach (Node node in nc.List)
			{
				if (Object.Equals(node.Key, key))
					return node;
				Node found = Find(node.Nodes, key);
				if (found != null)
					return found;
			}
			return null;
		}

		internal void NodesChanged()
		{
			if (m_nodes == null)
				return;
			RecalcLayout();
			Invalidate();
		}

		internal void SetExpanded(Node node, bool expanded)
		{
			if (expanded && IsGroup(node) && GroupAutoCollapse)
			{
				foreach (Node other in m_nodes.List)
					other.Expanded = false;
			}
			node.Expanded = expanded;
			NodesChanged();
		}

		private bool IsGroup(Node node)
		{
			return m_groups && node.Collection == m_nodes;
		}

		private int RowHeight
		{
			get { return Math.Max(Font.Height, 16) + 4; }
		}

		private void RecalcLayout()
		{
			int width = ClientSize.Width;
			int height = ClientSize.Height;
			int total = LayoutAll(width, 0);
			bool scroll = total > height && height > 0;
			if (scroll)
				total = LayoutAll(width - m_scrollBar.Width, 0);
			else if (m_groups && GroupAutoAllocate && total < height)
				LayoutAll(width, height - total);
			m_scrollBar.Visible = scroll;
			if (scroll)
			{
				m_scrollBar.Minimum = 0;
				m_scrollBar.SmallChange = RowHeight;
				m_scrollBar.LargeChange = Math.Max(1, height);
				m_scrollBar.Maximum = total - 1;
				m_scrollBar.Value = Math.Min(m_scrollBar.Value, Math.Max(0, total - height));
			}
			else
			{
				m_scrollBar.Value = 0;
			}
		}

		private int LayoutAll(int width, int extra)
		{
			m_shown.Clear();
			int y = 0;
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				LayoutCollection(g, m_nodes, 0, Math.Max(0, width), ref y, extra);
			}
			return y;
		}

		private void LayoutCollection(Graphics g, NodeCollection nc, int x, int width, ref int y, int extra)
		{
			DefaultCollectionVC vc = nc.VC;
			Edges edges = vc.MeasureEdges(this, nc, g);
			Rectangle bounds = new Rectangle(x, y, width, 0);
			vc.AdjustBeforeDrawing(this, nc, ref bounds);
			int top = y;
			y += edges.Top;
			int left = bounds.X + edges.Left;
			int inner = Math.Max(0, bounds.Width - edges.Left - edges.Right);
			foreach (Node node in nc.List)
			{
				bool group = IsGroup(node);
				int h = RowHeight + (group ? 6 : 0);
				node.BoundsValue = new Rectangle(left, y, inner, h);
				m_shown.Add(node);
				y += h;
				if (node.Expanded && node.Nodes.List.Count > 0)
				{
					int indent = group ? 0 : Indent;
					LayoutCollection(g, node.Nodes, left + indent, Math.Max(0, inner - indent), ref y, 0);
				}
				if (group && node.Expanded && extra > 0)
				{
					y += extra;
					extra = 0;
				}
			}
			y += edges.Bottom;
			nc.BoundsValue = new Rectangle(bounds.X, top, bounds.Width, y - top);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			NodesChanged();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			NodesChanged();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TranslateTransform(0, -m_scrollBar.Value);
			Rectangle clip = e.ClipRectangle;
			clip.Offset(0, m_scrollBar.Value);
			PaintCollection(g, m_nodes, clip);
		}

		private void PaintCollection(Graphics g, NodeCollection nc, Rectangle clip)
		{
			nc.VC.Draw(this, nc, g, clip, true);
			foreach (Node node in nc.List)
			{
				if (node.BoundsValue.IntersectsWith(clip))
				{
					if (IsGroup(node))
						PaintGroup(g, node);
					else
						PaintNode(g, node);
				}
				if (node.Expanded && node.Nodes.List.Count > 0)
					PaintCollection(g, node.Nodes, clip);
			}
			nc.VC.Draw(this, nc, g, clip, false);
		}

		private void PaintGroup(Graphics g, Node node)
		{
			Rectangle r = node.BoundsValue;
			if (r.Width <= 0)
				return;
			Color light = node == m_selected ? CurrentSelectionColor : SystemColors.Window;
			using (Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(r, light, SystemColors.InactiveCaption, 90f))
			{
				g.FillRectangle(brush, r);
			}
			g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
			int x = r.X + 4;
			if (DrawNodeImage(g, node, x, r))
				x += 20;
			using (Font bold = new Font(Font, FontStyle.Bold))
			{
				TextRenderer.DrawText(g, node.Text, bold, new Rectangle(x, r.Y, Math.Max(0, r.Right - x - 14), r.Height), ForeColor,
					TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			}
		}

		private void PaintNode(Graphics g, Node node)
		{
			Rectangle r = node.BoundsValue;
			if (node.Nodes.List.Count > 0)
			{
				Rectangle box = new Rectangle(r.X + 4, r.Y + (r.Height - 9) / 2, 8, 8);
				g.FillRectangle(SystemBrushes.Window, box);
				g.DrawRectangle(SystemPens.ControlDark, box);
				g.DrawLine(SystemPens.ControlText, box.X + 2, box.Y + 4, box.Right - 2, box.Y + 4);
				if (!node.Expanded)
					g.DrawLine(SystemPens.ControlText, box.X + 4, box.Y + 2, box.X + 4, box.Bottom - 2);
			}
			int x = r.X + GlyphWidth;
			if (node.CheckStates != NodeCheckStates.None)
			{
				Rectangle check = CheckRectangle(node);
				ButtonState state = ButtonState.Flat | (node.Checked ? ButtonState.Checked : ButtonState.Normal);
				if (node.CheckStates == NodeCheckStates.Radio)
					ControlPaint.DrawRadioButton(g, check, state);
				else
					ControlPaint.DrawCheckBox(g, check, state);
				x += 16;
			}
			if (DrawNodeImage(g, node, x, r))
				x += 18;
			Rectangle textRect = new Rectangle(x, r.Y + 1, Math.Max(0, r.Right - x), r.Height - 2);
			if (node == m_selected)
			{
				using (Brush brush = new SolidBrush(CurrentSelectionColor))
				{
					g.FillRectangle(brush, textRect);
				}
			}
			TextRenderer.DrawText(g, node.Text, Font, new Rectangle(textRect.X + 2, textRect.Y, Math.Max(0, textRect.Width - 2), textRect.Height), ForeColor,
				TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}

		private Color CurrentSelectionColor
		{
			get { return Focused ? SelectedBackColor : SelectedNoFocusBackColor; }
		}

		private static bool DrawNodeImage(Graphics g, Node node, int x, Rectangle row)
		{
			Rectangle rect = new Rectangle(x, row.Y + (row.Height - 16) / 2, 16, 16);
			if (node.Icon != null)
				g.DrawIcon(node.Icon, rect);
			else if (node.Image != null)
				g.DrawImage(node.Image, rect);
			else
				return false;
			return true;
		}

		private static Rectangle CheckRectangle(Node node)
		{
			Rectangle r = node.BoundsValue;
			return new Rectangle(r.X + GlyphWidth, r.Y + (r.Height - 13) / 2, 13, 13);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		private Node NodeAt(Point point)
		{
			Point p = new Point(point.X, point.Y + m_scrollBar.Value);
			foreach (Node node in m_shown)
			{
				if (node.BoundsValue.Contains(p))
					return node;
			}
			return null;
		}

		private void Select(Node node)
		{
			if (node != m_selected)
			{
				m_selected = node;
				EnsureVisible(node);
				Invalidate();
			}
		}

		private void EnsureVisible(Node node)
		{
			if (node == null || !m_scrollBar.Visible)
				return;
			Rectangle r = node.BoundsValue;
			int view = ClientSize.Height;
			int value = m_scrollBar.Value;
			if (r.Top < value)
				value = r.Top;
			else if (r.Bottom > value + view)
				value = r.Bottom - view;
			m_scrollBar.Value = Math.Max(m_scrollBar.Minimum, Math.Min(value, m_scrollBar.Maximum - m_scrollBar.LargeChange + 1));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			TimeSpan sinceLast = DateTime.Now - m_lastClickTime;
			Size near = SystemInformation.DoubleClickSize;
			bool doubleClick = e.Clicks >= 2
				|| (sinceLast.TotalMilliseconds <= SystemInformation.DoubleClickTime
					&& Math.Abs(e.X - m_lastClickPoint.X) <= near.Width && Math.Abs(e.Y - m_lastClickPoint.Y) <= near.Height);
			m_lastClickTime = doubleClick ? DateTime.MinValue : DateTime.Now;
			m_lastClickPoint = e.Location;

			Node node = NodeAt(e.Location);
			if (node == null)
				return;
			Select(node);
			if (doubleClick)
			{
				if (DoubleClickExpand != ClickExpandAction.None && node.Nodes.List.Count > 0)
					SetExpanded(node, !node.Expanded);
				base.OnDoubleClick(new MouseEventArgs(e.Button, 2, e.X, e.Y, 0));
				return;
			}
			if (e.Button != MouseButtons.Left)
				return;
			Point p = new Point(e.X, e.Y + m_scrollBar.Value);
			if (IsGroup(node))
			{
				if (GroupClickExpand == ClickExpandAction.ExpandOnMouseDown)
					SetExpanded(node, !node.Expanded);
			}
			else if (p.X < node.BoundsValue.X + GlyphWidth && node.Nodes.List.Count > 0)
			{
				SetExpanded(node, !node.Expanded);
			}
			else if (node.CheckStates != NodeCheckStates.None && CheckRectangle(node).Contains(p))
			{
				node.Checked = node.CheckStates == NodeCheckStates.Radio ? true : !node.Checked;
			}
		}

		// DoubleClick is raised by the control itself, with MouseEventArgs, from OnMouseDown.
		protected override void OnDoubleClick(EventArgs e)
		{
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Node node = NodeAt(e.Location);
			if (node != m_tipNode)
			{
				m_tipNode = node;
				m_toolTip.SetToolTip(this, node != null && node.Tooltip != null ? node.Tooltip : "");
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!m_scrollBar.Visible)
				return;
			int value = m_scrollBar.Value - Math.Sign(e.Delta) * 3 * RowHeight;
			m_scrollBar.Value = Math.Max(0, Math.Min(value, m_scrollBar.Maximum - m_scrollBar.LargeChange + 1));
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Enter:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		// Arrows move the selection and expand or collapse; Enter and Space are left to the
		// KeyPress handlers.
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (m_shown.Count == 0)
				return;
			int index = m_selected != null ? m_shown.IndexOf(m_selected) : -1;
			switch (e.KeyCode)
			{
				case Keys.Up:
					Select(m_shown[Math.Max(0, index - 1)]);
					break;
				case Keys.Down:
					Select(m_shown[Math.Min(m_shown.Count - 1, index + 1)]);
					break;
				case Keys.Right:
					if (m_selected != null && !m_selected.Expanded && m_selected.Nodes.List.Count > 0)
						SetExpanded(m_selected, true);
					break;
				case Keys.Left:
					if (m_selected != null && m_selected.Expanded && m_selected.Nodes.List.Count > 0)
						SetExpanded(m_selected, false);
					else if (m_selected != null && m_selected.Parent != null)
						Select(m_selected.Parent);
					break;
				default:
					return;
			}
			e.Handled = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
