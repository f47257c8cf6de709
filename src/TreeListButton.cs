/*
 * Draws and tracks a small 16x14 button in column 1 of a tree list for nodes at levels 1–3. Its
 * pictures are drawn from panel.TreeImages: normal, highlighted or pressed, stacked one above
 * another. Mouse move sets HighlightNode and turns the panel's per-level tooltips on or off, and
 * mouse down sets SelectedNode. Mouse up raises OnClick with the node as sender when the release
 * is over the button, then clears the selection. Each state change invalidates the affected
 * column-1 cells so Paint redraws them, and hit tests use bounds as last centred by Paint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace AddinExpress.AddIns.xlFindBrokenLinks
{
  public class TreeListButton
  {
    ADXExcelTaskPane1 panel;
    TreeList owner;
    TreeListNode highlightNode, selectedNode;
    Rectangle bounds;

    public TreeListButton(ADXExcelTaskPane1 APanel, TreeList AOwner)
    {
      panel = APanel;
      owner = AOwner;
      // Button size at the cell origin; UpdateBounds later centres it inside the painted cell.
      bounds = new Rectangle(0, 0, 16, 14);
    }

    public void Dispose()
    {
    }

    public event EventHandler OnClick;

    public TreeListNode SelectedNode
    {
      get { return selectedNode; }
      set
      {
        if (selectedNode != value)
        {
          // The old and new cells are both invalidated so that each repaints with its new image.
          if (selectedNode != null)
          {
            owner.InvalidateCell(selectedNode, owner.Columns[1]);
          }
          selectedNode = value;
          if (value != null)
          {
            owner.InvalidateCell(value, owner.Columns[1]);
          }
          // Pending messages are processed here, so the repaint can happen before the setter
          // returns.
          Application.DoEvents();
        }
      }
    }

    public TreeListNode HighlightNode
    {
      get { return highlightNode; }
      set
      {
        if (highlightNode != value)
        {
          if (highlightNode != null)
          {
            owner.InvalidateCell(highlightNode, owner.Columns[1]);
          }
          highlightNode = value;
          if (value != null)
          {
            owner.InvalidateCell(value, owner.Columns[1]);
          }
        }
      }
    }

    private Rectangle GetImageBounds(TreeListNode node)
    {
      // These are source rectangles in the image strip: pressed at y 30, highlighted at y 15,
      // normal at y 0. A selected node takes the pressed image even when it is also highlighted.
      if (node == selectedNode)  
      {
        return new Rectangle(0, 30, bounds.Width, bounds.Height);
      }
      else if (node == highlightNode)  
      {
        return new Rectangle(0, 15, bounds.Width, bounds.Height);
      }
      return new Rectangle(0, 0, bounds.Width, bounds.Height);
    }

    private void UpdateBounds(Rectangle paintRect)
    {
      // With a 40x20 cell, X becomes (40-16)/2 = 12 and Y becomes (20-14)/2 = 3. A cell that is
      // not larger in a dimension keeps the previous offset.
      if (paintRect.Width > bounds.Width)
        bounds.X = (paintRect.Width - bounds.Width) / 2;
      if (paintRect.Height > bounds.Height)
        bounds.Y = (paintRect.Height - bounds.Height) / 2;
    }

    public void Paint(TreeListNode node, Rectangle rect, Graphics dc)
    {
      UpdateBounds(rect);
      if ((node.Level == 1) || (node.Level == 2) || (node.Level == 3))  
      {
        Rectangle imgBounds = GetImageBounds(node);
        Rectangle bmpRect = imgBounds;
        // The button is centred in the cell and then moved one pixel left.
        bmpRect.X = rect.X + (rect.Width - imgBounds.Width) / 2 - 1;
        bmpRect.Y = rect.Y + (rect.Height - imgBounds.Height) / 2;
        dc.DrawImage(panel.TreeImages, bmpRect, imgBounds, GraphicsUnit.Pixel);
      }
    }

    public bool DoMouseMove(MouseEventArgs e)
    {
      Point pt = new Point(e.X, e.Y);
      // While any mouse button is held, the highlight and tooltips stay as they are.
      if (e.Button != MouseButtons.None) 
        return true;
      var info = panel.GetTreeListHitTest(pt);
      if ((info != null) && (info.HitInfoType == HitInfoType.Cell) && (info.Column.AbsoluteIndex == 1))  
      {
        Rectangle bounds = info.CellInfo.Bounds;
        // The point is made relative to the cell so it can be compared with the cell-relative
        // button bounds.
        pt.Offset(-bounds.Left, -bounds.Top);
        if (this.bounds.Contains(pt) && (info.Node.Level == 1))
        {
          panel.ToolTipActivate1(true);
          HighlightNode = info.Node;
          return true;
        }
        else
        {
          // A miss clears this level's tooltip and the highlight before the next level is tried.
          // Only the tooltip for the node's own level stays active after a hit.
          panel.ToolTipActivate1(false);
          HighlightNode = null;
        }
        if (this.bounds.Contains(pt) && (info.Node.Level == 2))
        {
          panel.ToolTipActivate2(true);
          HighlightNode = info.Node;
          return true;
        }
        else
        {
          panel.ToolTipActivate2(false);
          HighlightNode = null;
        }
        if (this.bounds.Contains(pt) && (info.Node.Level == 3))
        {
          panel.ToolTipActivate3(true);
          HighlightNode = info.Node;
          return true;
        }
        else
        {
          panel.ToolTipActivate3(false);
          HighlightNode = null;
        }
      }
      else
      {
        // Outside column 1, every tooltip is turned off and nothing is highlighted.
        panel.ToolTipActivate1(false);
        panel.ToolTipActivate2(false);
        panel.ToolTipActivate3(false);
        HighlightNode = null;
      }
      return false;
    }

    public bool DoMouseDown(MouseEventArgs e)
    {
      bool result = false;
      Point pt = new Point(e.X, e.Y);
      var info = panel.GetTreeListHitTest(pt);
      if ((info != null) && (info.HitInfoType == HitInfoType.Cell) && (info.Column.AbsoluteIndex == 1))  
      {
        Rectangle bounds = info.CellInfo.Bounds;
        pt.Offset(-bounds.Left, -bounds.Top);
        // A press inside the button area selects the node, showing the pressed image.
        if (this.bounds.Contains(pt))  
        {
          SelectedNode = info.Node;
          result = true;
        }
      }
      return result;
    }

    public bool DoMouseUp(MouseEventArgs e)
    {
      bool result = false;
      Point pt = new Point(e.X, e.Y);
      var info = panel.GetTreeListHitTest(pt);
      // Only a left-button release over the button of a level 1–3 node counts as a click; the
      // event args are null.
      if ((e.Button == MouseButtons.Left) && (info != null) && (info.HitInfoType == HitInfoType.Cell) && (info.Column.AbsoluteIndex == 1))
      {
        if ((info.Node.Level == 1) || (info.Node.Level == 2) || (info.Node.Level == 3))  
        {
          Rectangle bounds = info.CellInfo.Bounds;
          pt.Offset(-bounds.Left, -bounds.Top);
          if (this.bounds.Contains(pt))  
          {
            if (OnClick != null)
              OnClick(info.Node, null);
            result = true;
          }
        }
      }
      // The selection is cleared on every release, hit or not, so the pressed image is always
      // removed.
      SelectedNode = null;

      return result;
    }

  }
}
