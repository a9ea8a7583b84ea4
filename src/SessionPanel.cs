/*
 * A floating panel that shows session rating and lobby tribes over the game window. Its buttons
 * change the persisted session and preferences through main, and it repaints through
 * MatchHud.Session. Follow repositions it each time it is called and ticks the tribe tracker from
 * the current state.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TavernLens {
 public class SessionPanel: Floating {
  readonly Main main; public readonly LobbyTribes Tribes=new LobbyTribes();
  readonly Button edit, reset, collapse, scan; public bool Collapsed;
  /// <summary>
  /// The collapsed state is read back from saved settings, and the collapse button writes every
  /// change straight back to them.
  /// </summary>
  public SessionPanel(Main m){main=m;Size=new Size(250,385);BackColor=Color.FromArgb(39,44,47);edit=Theme.Button("Set MMR",EditRating);scan=Theme.Button("Automatic rating",()=>{});reset=Theme.Button("New session",()=>{main.Session.Reset();main.SaveSession();Invalidate();});collapse=Theme.Button("−",()=>{Collapsed=!Collapsed;main.Settings.SessionCollapsed=Collapsed;main.SavePreferences();Invalidate();});Collapsed=main.Settings.SessionCollapsed;Controls.AddRange(new Control[]{edit,reset,collapse,scan});}
  public void Follow(Rectangle game){
   // The expanded height grows 34 per recorded game, counted between 2 and 8, and is capped 45
   // below the game's height. For example, 5 games gives 316+170=486, and a 400-high game caps it
   // at 355.
   Tribes.Tick(main.State);int h=Collapsed?30:System.Math.Min(316+34*System.Math.Max(2,System.Math.Min(8,main.Session.Games.Count)),game.Height-45);Place(new Rectangle(game.Left+12,game.Top+20,260,h));
   // The lower buttons are placed as offsets from the bottom edge, so they follow the height just
   // chosen.
   collapse.SetBounds(236,3,22,24);collapse.Text=Collapsed?"+":"−";edit.Visible=scan.Visible=false;reset.Visible=false;scan.SetBounds(12,Height-79,224,31);edit.SetBounds(12,Height-43,92,32);reset.SetBounds(110,Height-43,126,32);Invalidate();
  }
  void EditRating(){ using(var f=new Form{Text="Session rating",Size=new Size(330,220),StartPosition=FormStartPosition.CenterScreen,FormBorderStyle=FormBorderStyle.FixedDialog,MaximizeBox=false,MinimizeBox=false,BackColor=Theme.Panel,ForeColor=Theme.Ink}){
    var label=Theme.Label("Enter the rating shown in Hearthstone.\nThis value is manually entered.",16,15,290,45,10f,Theme.Ink);
    var input=new NumericUpDown{Minimum=0,Maximum=100000,Value=main.Session.CurrentRating??0,Bounds=new Rectangle(18,73,276,30),Font=Theme.Font(14f,false)};
    // Setting DialogResult closes the modal dialog, and AcceptButton lets Enter save. The using
    // block disposes the form once ShowDialog returns.
    var ok=Theme.Button("Save rating",()=>{main.Session.ApplyRating((int)input.Value);main.SaveSession();f.DialogResult=DialogResult.OK;});ok.SetBounds(18,121,276,34);f.Controls.AddRange(new Control[]{label,input,ok});f.AcceptButton=ok;f.ShowDialog();Invalidate();} }
  /// <summary>
  /// NoPrefix makes an ampersand print literally instead of marking a mnemonic. The bold font is
  /// disposed after each draw.
  /// </summary>
  void TextLine(Graphics g,string text,int y,int height,int size=10,Color? color=null){using(Font f=Theme.Font(size,true))TextRenderer.DrawText(g,text,f,new Rectangle(9,y,Width-18,height),color??Theme.Ink,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter|TextFormatFlags.WordBreak|TextFormatFlags.NoPrefix);}
  protected override void OnPaint(PaintEventArgs e){base.OnPaint(e);MatchHud.Session(e.Graphics,Width,Height,main,Tribes.Available,Collapsed);}
 }
}
