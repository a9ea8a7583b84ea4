/*
 * Draws a scrollable, owner-painted list of card rows over cropped card art, a transparent preview
 * window beside it, and pentagon tier buttons. RibbonList keeps row rectangles in unscrolled
 * content coordinates. LayoutRows rebuilds them when the rows or the size change, and the scroll
 * offset is applied only when painting and hit-testing. Hovering or clicking a card row shows that
 * card in TwinPreview, and any scroll or row change hides the preview.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using HearthMirror.Objects;
namespace TavernLens {
 // One element of the ribbon: a clickable entry or a heading, with an
 // optional caption that may wrap over several lines.
 public class RibbonRow{public string Title;public string CardId;public string Caption;public bool Heading;public bool FullText;public Action Click;public Entity Observed;}
 // Paint-only preview of a card and its golden version, placed beside
 // the ribbon at the height of the hovered row.
 public class TwinPreview : Floating {
  readonly Main main; Card card;Entity observed;
  /// <summary>
  /// The background colour doubles as the transparency key, so whatever Clear paints is see-through
  /// and only the card images show.
  /// </summary>
  public TwinPreview(Main m){main=m;Size=new Size(450,310);BackColor=Color.FromArgb(1,2,3);TransparencyKey=BackColor;PassThrough(true);}
  public void Display(string id,Entity unit,Control anchor,int y){Owner=anchor.FindForm();card=main.Catalog.Get(id);observed=unit;if(card==null){Hide();return;}
   // The window sits Width+8 px left of the anchor at the row's y, then is clamped into the
   // screen's working area. Art for the base and golden versions is requested before painting.
   var baseId=main.Catalog.BaseId(id);var golden=main.Catalog.Golden(baseId);ArtCache.Request(new[]{baseId,golden==null?null:golden.id},main.Catalog.Cards.build);var s=Screen.FromControl(anchor).WorkingArea;var p=anchor.PointToScreen(new Point(-Width-8,y));p.X=Math.Max(s.Left,Math.Min(p.X,s.Right-Width));p.Y=Math.Max(s.Top,Math.Min(p.Y,s.Bottom-Height));Place(new Rectangle(p,Size));Invalidate();
  }
  /// <summary>
  /// Draws the base card, falling back to the stored card, with its golden version in a left column
  /// when one exists. With Width 450 the two tiles are 219 px wide at x=3 and x=228. Images not yet
  /// cached are skipped until a later repaint.
  /// </summary>
  protected override void OnPaint(PaintEventArgs e){ e.Graphics.Clear(BackColor);if(card==null){return;}var source=main.Catalog.Get(main.Catalog.BaseId(card.id))??card;var gold=main.Catalog.Golden(source.id);var images=gold==null?new[]{source}:new[]{gold,source};for(int i=0;i<images.Length;i++){var im=ArtCache.Get(images[i].id,main.Catalog.Cards.build);if(im!=null) e.Graphics.DrawImage(im,CardTile.Fit(im,new Rectangle(i*Width/images.Length+3,0,Width/images.Length-6,Height)));} }
 }
 public class RibbonList : Control {
  readonly Main main;readonly TwinPreview preview;
  public List<RibbonRow> Rows=new List<RibbonRow>();readonly List<Rectangle> bounds=new List<Rectangle>();int hovered=-1;public int ScrollOffset{get{return scrollOffset;}}int scrollOffset,contentHeight,dragY,dragOffset;bool dragging;
  Rectangle ScrollTrack{get{return new Rectangle(Width-12,3,10,Math.Max(1,Height-6));}}
  /// <summary>
  /// Thumb height is the visible fraction of the track, with a 28 px minimum. Height 400 and
  /// contentHeight 1000 give a 394 px track and a 157 px thumb; at offset 300 of 600 its top is
  /// 3+118=121.
  /// </summary>
  Rectangle ScrollThumb{get{var t=ScrollTrack;var h=Math.Min(t.Height,Math.Max(28,(int)(t.Height*(double)Height/Math.Max(1,contentHeight))));var y=t.Y+(int)(scrollOffset/(double)Math.Max(1,contentHeight-Height)*(t.Height-h));return new Rectangle(t.X+2,y,6,h);}}
  /// <summary>
  /// Clamps to 0..contentHeight-Height. Hover and preview are dropped because the row under the
  /// cursor has moved.
  /// </summary>
  public void ScrollTo(int value){scrollOffset=Math.Max(0,Math.Min(value,Math.Max(0,contentHeight-Height)));preview.Hide();hovered=-1;Invalidate();}
  protected override void OnMouseWheel(MouseEventArgs e){base.OnMouseWheel(e);ScrollTo(scrollOffset-e.Delta*48/120);}
  /// <summary>
  /// Pressing the track beside the thumb pages one control height toward the press. dragOffset is
  /// then reset so a following drag continues from the new position.
  /// </summary>
  protected override void OnMouseDown(MouseEventArgs e){base.OnMouseDown(e);if(e.Button==MouseButtons.Left&&contentHeight>Height&&ScrollTrack.Contains(e.Location)){Capture=true;dragging=true;dragY=e.Y;dragOffset=scrollOffset;if(!ScrollThumb.Contains(e.Location)){ScrollTo(scrollOffset+(e.Y<ScrollThumb.Top?-Height:Height));dragOffset=scrollOffset;}}}
  protected override void OnMouseUp(MouseEventArgs e){base.OnMouseUp(e);dragging=false;Capture=false;}
  public RibbonList(Main m,TwinPreview p){main=m;preview=p;Dock=DockStyle.Fill;DoubleBuffered=true;BackColor=Theme.Bg;MouseLeave+=delegate{if(OverlayDrag.Alt)return;hovered=-1;preview.Hide();Invalidate();};}
  public void SetRows(IEnumerable<RibbonRow> rows,bool preserveScroll=false){
   // With preserveScroll, an unchanged signature of title, caption and card id returns early,
   // ignoring changes to other fields. Otherwise scroll is zeroed before layout so the new content
   // height is used, then the old offset is restored within the new range.
   var next=rows.ToList();if(preserveScroll&&string.Join("|",Rows.Select(r=>r.Title+r.Caption+r.CardId))==string.Join("|",next.Select(r=>r.Title+r.Caption+r.CardId))) return;var previous=scrollOffset;Rows=next;hovered=-1;preview.Hide();scrollOffset=0;LayoutRows();if(preserveScroll)ScrollTo(previous);Invalidate();ArtCache.Request(Rows.Select(r=>r.CardId),main.Catalog.Cards.build);
  }
  void LayoutRows(){
   bounds.Clear();int top=6;
   foreach(var r in Rows){
    // Heights include a 3 px gap: headings 32, plain rows 48, captioned rows 66.
    int h=r.Heading?32:r.Caption==null?48:66;
    // FullText rows instead measure the wrapped caption and add 48 px for the title band.
    if(r.FullText)using(var f=Theme.Font(8f,false))h=TextRenderer.MeasureText(r.Caption??"",f,new Size(Math.Max(50,ClientSize.Width-49),1000),TextFormatFlags.WordBreak).Height+48;
    bounds.Add(new Rectangle(8,top,Math.Max(20,ClientSize.Width-24),h-3));top+=h;
   }
   // A heading plus one captioned row ends at 6+32+66=104, so contentHeight is 112. The offset is
   // re-clamped because a resize can shrink the range.
   contentHeight=top+8;scrollOffset=Math.Min(scrollOffset,Math.Max(0,contentHeight-Height));
  }
  protected override void OnResize(EventArgs e){base.OnResize(e);LayoutRows();}
  /// <summary>
  /// The scrollbar strip never hits a row, and the point is shifted into the same content
  /// coordinates as bounds.
  /// </summary>
  int Hit(Point p){if(ScrollTrack.Contains(p))return -1;p.Y+=scrollOffset;for(int i=0;i<bounds.Count;i++)if(bounds[i].Contains(p))return i;return -1;}
  /// <summary>
  /// A drag scales pointer travel by scroll range over free track, about 2.5 px per pixel with a
  /// 600 px range and a 237 px free track. Otherwise the preview is refreshed only when the hovered
  /// row changes or the preview was hidden.
  /// </summary>
  protected override void OnMouseMove(MouseEventArgs e){if(OverlayDrag.Alt)return;base.OnMouseMove(e);if(dragging){ScrollTo(dragOffset+(int)((e.Y-dragY)*(double)Math.Max(0,contentHeight-Height)/Math.Max(1,ScrollTrack.Height-ScrollThumb.Height)));return;}int h=Hit(e.Location);if(h==hovered&&preview.Visible)return;hovered=h;Cursor=h>=0&&!Rows[h].Heading?Cursors.Hand:Cursors.Default;if(h>=0&&!Rows[h].Heading&&Rows[h].CardId!=null)preview.Display(Rows[h].CardId,Rows[h].Observed,this,e.Y);else preview.Hide();Invalidate();}
  protected override void OnMouseClick(MouseEventArgs e){
   base.OnMouseClick(e);int i=Hit(e.Location);if(i<0)return;
   // Right-click opens a menu only for pool cards. It toggles the base id and each slash-separated
   // tribe in the pinned sets, where a failed Remove means add, and saves on each toggle. Right
   // clicks on card rows never run Click.
   if(e.Button==MouseButtons.Right&&Rows[i].CardId!=null){var card=main.Catalog.Get(Rows[i].CardId);if(card!=null&&card.pool){var menu=new ContextMenuStrip();var id=main.Catalog.BaseId(card.id);menu.Items.Add(main.Settings.PinnedCards.Contains(id)?"Unwatch this minion":"Watch this minion",null,delegate{if(!main.Settings.PinnedCards.Remove(id))main.Settings.PinnedCards.Add(id);main.SavePreferences();Invalidate();});foreach(var tribe in card.tribe.Split('/').Select(t=>t.Trim()).Where(t=>t!=""))menu.Items.Add(main.Settings.PinnedTribes.Contains(tribe)?"Unwatch "+tribe:"Watch "+tribe,null,delegate(object sender,EventArgs args){if(!main.Settings.PinnedTribes.Remove(tribe))main.Settings.PinnedTribes.Add(tribe);main.SavePreferences();Invalidate();});menu.Closed+=delegate(object sender,ToolStripDropDownClosedEventArgs args){menu.Dispose();};menu.Show(this,e.Location);}return;}
   if(Rows[i].Click!=null)Rows[i].Click();
   else if(Rows[i].CardId!=null)preview.Display(Rows[i].CardId,Rows[i].Observed,this,e.Y);
  }
  protected override void OnPaint(PaintEventArgs e){
   base.OnPaint(e);var g=e.Graphics;
   for(int k=0;k<Rows.Count;k++){
    var b=bounds[k];b.Offset(0,-scrollOffset);if(b.Bottom<0||b.Top>Height)continue;var r=Rows[k];
    using(var brush=new SolidBrush(r.Heading?Color.FromArgb(31,42,56):Theme.Panel))g.FillRectangle(brush,b);
    if(!r.Heading&&r.CardId!=null){
     var im=ArtCache.Get(r.CardId,main.Catalog.Cards.build);
     if(im!=null){
      // Crops a band 62% of the image wide, starting 19% in and centred 29% down, with the row's
      // aspect ratio. A 512 px image in a 280×63 row uses about 317×71 source pixels.
      float srcW=im.Width*0.62f,srcH=srcW*b.Height/b.Width;
      g.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
      g.DrawImage(im,b,new RectangleF(im.Width*0.19f,im.Height*0.29f-srcH/2f,srcW,srcH),GraphicsUnit.Pixel);
      using(var fade=new System.Drawing.Drawing2D.LinearGradientBrush(b,Color.FromArgb(235,12,17,20),Color.FromArgb(65,10,14,16),0f))g.FillRectangle(fade,b);
     }
    }
    using(var pen=new Pen(k==hovered?Theme.Gold:Design.Border))g.DrawRectangle(pen,b);
    using(var f=new Font("Segoe UI",r.Heading?9f:10f,FontStyle.Bold)){
     var rect=new Rectangle(b.X+9,b.Y+4,b.Width-29,r.Caption==null?b.Height-8:26);
     var shadow=rect;shadow.Offset(1,2);
     TextRenderer.DrawText(g,r.Title,f,shadow,Color.Black,TextFormatFlags.EndEllipsis|TextFormatFlags.NoPrefix|TextFormatFlags.VerticalCenter);
     TextRenderer.DrawText(g,(!r.Heading&&r.CardId!=null&&OverlayContext.Watched(main,r.CardId)?"★ ":"")+r.Title,f,rect,Theme.Ink,TextFormatFlags.EndEllipsis|TextFormatFlags.NoPrefix|TextFormatFlags.VerticalCenter);
    }
    // FullText captions wrap in the remaining height; others are drawn as one ellipsized line.
    if(r.Caption!=null)using(var f=Theme.Font(8f,false))TextRenderer.DrawText(g,r.Caption,f,new Rectangle(b.X+10,b.Y+31,b.Width-25,r.FullText?b.Height-37:22),Theme.Muted,r.FullText?TextFormatFlags.WordBreak:TextFormatFlags.EndEllipsis);
    if(r.Click!=null)using(var f=Theme.Font(15f,true))TextRenderer.DrawText(g,"›",f,new Rectangle(b.Right-20,b.Y+7,18,30),Theme.Gold);
   }
   if(contentHeight>Height){using(var b=new SolidBrush(BackColor))g.FillRectangle(b,ScrollTrack);using(var b=new SolidBrush(dragging?Theme.Muted:Color.FromArgb(65,74,86)))g.FillRectangle(b,ScrollThumb);}
  }
 }
 public class TierButton : SoftButton {
  public int Tier;
  public TierButton(int t){Tier=t;Size=new Size(36,40);Margin=new Padding(1);AccessibleName="Tavern tier "+t;}
   /// <summary>
   /// Clears to the parent's colour so the corners outside the pennant blend in. Active switches to
   /// a purple fill, a yellow outline and a gold number.
   /// </summary>
   protected override void OnPaint(PaintEventArgs e){Graphics g=e.Graphics;g.Clear(Parent==null?Theme.Panel:Parent.BackColor);g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;Point[] shape={new Point(6,4),new Point(Width-6,4),new Point(Width-7,28),new Point(Width/2,36),new Point(7,28)};using(SolidBrush fill=new SolidBrush(Active?Color.FromArgb(115,32,137):Color.FromArgb(48,37,56)))using(Pen pen=new Pen(Active?Color.FromArgb(217,218,65):Design.Border,Active?2f:1f)){g.FillPolygon(fill,shape);g.DrawPolygon(pen,shape);}using(Font f=Theme.Font(12f,true))TextRenderer.DrawText(g,Tier.ToString(),f,new Rectangle(0,5,Width,27),Active?Theme.Gold:Theme.Muted,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter);}
 }
}
