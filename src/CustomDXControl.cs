/*
 * Gives a DevExpress tree list a view info that moves each node's content left when the node has
 * no select image or state image, so an empty icon slot leaves no gap. CreateViewInfo swaps in the
 * custom view info, and each override first lets the base class lay out the row and then corrects
 * the result.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Excel = Microsoft.Office.Interop.Excel;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.ViewInfo;

namespace AddinExpress.AddIns.xlFindBrokenLinks
{
  [ComVisible(false)]
  public class CustomDXTreeList : TreeList
  {
    public CustomDXTreeList() : base()
    {
    }
    protected override TreeListViewInfo CreateViewInfo()
    {
      return new CustomDXTreeListViewInfo(this);
    }
  }

  [ComVisible(false)]
  public class CustomDXTreeListViewInfo : TreeListViewInfo
  {
    public CustomDXTreeListViewInfo(TreeList treeList)
      : base(treeList)
    {
    }
    protected override Point GetDataBoundsLocation(TreeListNode node, int top)
    {
      Point result = base.GetDataBoundsLocation(node, top);
      // When a select image size is set but this node has no select image (index -1), the data
      // moves left by that width; a base X of 40 with a 16-wide slot gives 24.
      if (Size.Empty != RC.SelectImageSize && -1 == node.SelectImageIndex)
      {
        result.X -= RC.SelectImageSize.Width;
      }
      if (Size.Empty != RC.StateImageSize && -1 == node.StateImageIndex)
      {
        // Only levels 0 and 4+ lose the empty state-image slot; levels 1–3 keep it.
        if ((node.Level == 0) || (node.Level > 3))
        {
          result.X -= RC.StateImageSize.Width;
        }
      }
      return result;
    }
    protected override void CalcStateImage(RowInfo ri)
    {
      base.CalcStateImage(ri);
      // The state image moves left by the same amount, so it stays next to the shifted data.
      if (Size.Empty != RC.SelectImageSize && -1 == ri.Node.SelectImageIndex)
      {
        ri.StateImageLocation.X -= RC.SelectImageSize.Width;
      }
    }
    protected override void CalcSelectImage(RowInfo ri)
    {
      base.CalcSelectImage(ri);
      if (-1 == ri.Node.SelectImageIndex)
      {
        // A node without a select image gets an empty location instead of keeping the base
        // position.
        ri.SelectImageLocation = Point.Empty;
      }
    }
  }
}
