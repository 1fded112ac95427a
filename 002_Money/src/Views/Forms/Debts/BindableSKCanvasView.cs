/*
 * Adds a bindable float Progress, default 0 and two-way, to a SkiaSharp canvas view, so that each
 * change to it, from code or a binding, invalidates the surface and makes the canvas redraw.
 */
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;

namespace Money.Views.Forms.Debts
{
    public class BindableSKCanvasView : SKCanvasView
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(
                nameof(Progress),
                typeof(float),
                typeof(BindableSKCanvasView),
                0f,
                BindingMode.TwoWay,
                propertyChanged: RedrawCanvas);

        public float Progress
        {
            get { return (float)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        /// <summary>
        /// Called when Progress changes; the cast expects the bindable to be this view type, which
        /// the property registration sets up.
        /// </summary>
        static void RedrawCanvas(BindableObject bindable, object oldvalue, object newvalue)
        {
            (bindable as BindableSKCanvasView).InvalidateSurface();
        }
    }
}
