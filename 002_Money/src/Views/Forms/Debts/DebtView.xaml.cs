/*
 * Draws a ring showing how much of a debt is paid and lets the user fast-forward that debt. The
 * paint handler reads PaidProgress from the bound DebtWithSchedule. The click handler asks for
 * confirmation, advances the debt, publishes its Debt model under "SaveDebt" through
 * MessagingCenter, then requests a review. Both handlers cast BindingContext, so the view must be
 * bound to a DebtWithSchedule.
 */
using Money.Models.Debts;
using Money.Services.Store;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;

namespace Money.Views.Forms.Debts
{
    public partial class DebtView : ContentView
    {
        public DebtView()
        {
            InitializeComponent();
        }

        protected void OnProgressViewPaintSurface (object sender, SKPaintSurfaceEventArgs args)
        {
            try
            {
                SKImageInfo info = args.Info;
                SKCanvas canvas = args.Surface.Canvas;
                                
                canvas.Clear();

                // Converts view units to canvas pixels: a canvas 100 units wide drawn at 300
                // pixels gives scale 3, an 8-unit stroke of 24 px and a 76-unit ring of 228 px.
                var scale = (float)(info.Width / ProgressCanvas.Width);
                float lineStrokeWidth = 8 * scale;
                float size = 76 * scale;

                using SKPaint pathFill = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.FromHex("#e6e8eb").ToSKColor(),
                    StrokeWidth = lineStrokeWidth,
                    StrokeCap = SKStrokeCap.Square
                };

                using SKPaint pathLine = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.FromHex("#54b6ba").ToSKColor(),
                    StrokeWidth = lineStrokeWidth,
                    StrokeCap = SKStrokeCap.Square
                };

                // The square is inset by half the stroke so the stroke stays inside the ring size;
                // with width 300 it spans 48 to 252 on both axes.
                SKRect oval = new SKRect(info.Width / 2 - size/2 + lineStrokeWidth/2, info.Width / 2 - size / 2 + lineStrokeWidth / 2,
                    info.Width / 2 + size / 2 - lineStrokeWidth / 2, info.Width / 2 + size / 2 - lineStrokeWidth / 2);

                var arcPercent = ((DebtWithSchedule)this.BindingContext).PaidProgress;

                using SKPath pathLineFill = new SKPath();
                // -90 degrees is twelve o'clock, so a PaidProgress of 0.25 gives a gray 90-degree
                // sweep clockwise from the top.
                pathLineFill.AddArc(oval, -90, 360 * arcPercent);
                canvas.DrawPath(pathLineFill, pathFill);


                using SKPath pathLineProgress = new SKPath();
                // The teal arc starts where the gray one ends and covers the rest; with 0.25 it
                // starts at 0 degrees and sweeps 270.
                pathLineProgress.AddArc(oval, -90 + 360 * arcPercent, 360 * (1 - arcPercent));
                canvas.DrawPath(pathLineProgress, pathLine);
            }
            catch (Exception)
            {

            }
        }

        async void FF_Clicked(object sender, EventArgs e)
        {
            if (await Application.Current.MainPage.DisplayAlert("Fast Forward", "'Fast Forward' will update Debt to current date as if you were following pay off schedule. Are you ok with this?", "OK", "Cancel"))
            {
                var debt = (DebtWithSchedule)this.BindingContext;
                debt.FastForward();
                MessagingCenter.Send(this, "SaveDebt", debt.Debt);
                RequestReviewService.RequestReview();
            }
        }

    }
}
