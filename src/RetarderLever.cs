/*
 * Draws a WPF retarder lever: a vertical shaft with numbered notches, a knob at the current level,
 * a title and a status caption. All six dependency properties are flagged AffectsRender, so
 * setting any of them runs OnRender again. Nothing is drawn while Theme is null. MeasureOverride
 * supplies a default size when layout offers unbounded space.
 */
using System; using System.Windows; using System.Windows.Media;
namespace Ets2Overlay;
public sealed class RetarderLever:FrameworkElement{
 /// <summary>
 /// Level and Steps both go through Reg, so both are uint properties, with defaults 0 and 4.
 /// </summary>
 public static readonly DependencyProperty LevelProperty=Reg("Level",0),StepsProperty=Reg("Steps",4);
 public static readonly DependencyProperty MotorBrakeProperty=DependencyProperty.Register(nameof(MotorBrake),typeof(bool),typeof(RetarderLever),new FrameworkPropertyMetadata(false,FrameworkPropertyMetadataOptions.AffectsRender));
 public static readonly DependencyProperty ThemeProperty=DependencyProperty.Register(nameof(Theme),typeof(GaugeTheme),typeof(RetarderLever),new FrameworkPropertyMetadata(null,FrameworkPropertyMetadataOptions.AffectsRender)),AccentProperty=DependencyProperty.Register(nameof(Accent),typeof(Brush),typeof(RetarderLever),new FrameworkPropertyMetadata(Brushes.Orange,FrameworkPropertyMetadataOptions.AffectsRender)),LabelProperty=DependencyProperty.Register(nameof(Label),typeof(Brush),typeof(RetarderLever),new FrameworkPropertyMetadata(Brushes.White,FrameworkPropertyMetadataOptions.AffectsRender));
 static DependencyProperty Reg(string n,uint d)=>DependencyProperty.Register(n,typeof(uint),typeof(RetarderLever),new FrameworkPropertyMetadata(d,FrameworkPropertyMetadataOptions.AffectsRender));
 public uint Level{get=>(uint)GetValue(LevelProperty);set=>SetValue(LevelProperty,value);} public uint Steps{get=>(uint)GetValue(StepsProperty);set=>SetValue(StepsProperty,value);} public bool MotorBrake{get=>(bool)GetValue(MotorBrakeProperty);set=>SetValue(MotorBrakeProperty,value);} public GaugeTheme Theme{get=>(GaugeTheme)GetValue(ThemeProperty);set=>SetValue(ThemeProperty,value);} public Brush Accent{get=>(Brush)GetValue(AccentProperty);set=>SetValue(AccentProperty,value);} public Brush Label{get=>(Brush)GetValue(LabelProperty);set=>SetValue(LabelProperty,value);}
 /// <summary>
 /// An unbounded width or height falls back to 84 or 150; any finite size is claimed in full.
 /// </summary>
 protected override Size MeasureOverride(Size available)=>new(double.IsInfinity(available.Width)?84:available.Width,double.IsInfinity(available.Height)?150:available.Height);
 /// <summary>
 /// st is the highest notch: at least 1 and never below Level, so a Level above Steps lengthens the
 /// scale instead of placing the knob past its end; Steps 4 with Level 6 gives notches 0 to 6.
 /// </summary>
 protected override void OnRender(DrawingContext dc){var t=Theme; if(t==null)return;var w=ActualWidth;var h=ActualHeight;int st=(int)Math.Max(1,Math.Max(Steps,Level));double dpi=VisualTreeHelper.GetDpi(this).PixelsPerDip;
 Typeface tf=new(new FontFamily("Bahnschrift"),FontStyles.Normal,FontWeights.Bold,FontStretches.Normal);var title=new FormattedText("RETARDER",System.Globalization.CultureInfo.InvariantCulture,FlowDirection.LeftToRight,tf,9,Label,dpi);dc.DrawText(title,new Point((w-title.Width)/2,0));
 // Notches are spaced evenly from 22 down to 32 above the bottom, with notch 0 at the top; with
 // height 150 and st 4, Y(1) is 22+96/4=46. bot is held at or below... no, at or above top, so a
 // very short control collapses the scale rather than inverting it.
 double top=22,bot=Math.Max(top,h-32);double Y(int s)=>top+(bot-top)*s/st;
 // The shaft sits at 45% of the width, clamped between 36 and the width minus 40 when that leaves
 // room; width 84 gives 37.8.
 double x=Math.Clamp(w*0.45,36,Math.Max(36,w-40));var shaft=new Rect(x-13,top-4,26,bot-top+8);dc.DrawRoundedRectangle(new LinearGradientBrush(t.Bezel1,t.Bezel2,0),null,shaft,8,8);dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(12,12,12)),null,new Rect(x-3,top,6,bot-top),3,3);
 // Only the notch equal to Level gets the Accent colour and a 2-pixel tick.
 for(int s=0;s<=st;s++){bool lit=s==Level;var pen=new Pen(lit?Accent:Label,lit?2:1);dc.DrawLine(pen,new Point(x+14,Y(s)),new Point(x+20,Y(s)));var tx=new FormattedText(s.ToString(System.Globalization.CultureInfo.InvariantCulture),System.Globalization.CultureInfo.InvariantCulture,FlowDirection.LeftToRight,tf,11,lit?Accent:Label,dpi);dc.DrawText(tx,new Point(x+23,Y(s)-tx.Height/2));}
 double y=Y((int)Math.Min(Level,(uint)st));var stem=new Pen(new LinearGradientBrush(t.Bezel1,t.Bezel2,90),6){StartLineCap=PenLineCap.Round,EndLineCap=PenLineCap.Round};dc.DrawLine(stem,new Point(x,y),new Point(x-20,y+6));
 // The knob is filled with Accent whenever a retarder step is engaged, and with the theme's cap
 // colour at level 0.
 dc.DrawEllipse(Level>0?Accent:new SolidColorBrush(t.Cap),new Pen(Brushes.Black,1),new Point(x-23,y+7),8,8);
 // MotorBrake takes precedence over the step number in the caption, which is drawn 12 pixels above
 // the bottom edge.
 var mode=new FormattedText(MotorBrake?"MOTORBREMSE":Level>0?$"STUFE {Level}":"AUS",System.Globalization.CultureInfo.InvariantCulture,FlowDirection.LeftToRight,tf,9,MotorBrake||Level>0?Accent:Label,dpi);dc.DrawText(mode,new Point((w-mode.Width)/2,h-12));
 }
}
