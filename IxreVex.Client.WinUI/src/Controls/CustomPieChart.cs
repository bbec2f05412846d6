/*
 * Draws a circular progress chart whose wedge is an arc path supplied by the control template.
 * Progress is clamped to 0..1 and treated as a target: a size change, a change to Progress or
 * OuterCircleWidth, or a template application calls UpdateProgressArc, which runs a 0.5 s eased
 * animation of AnimatedProgress toward that target. Each change of AnimatedProgress redraws the
 * arc end point and the inner ellipse through UpdateArcGeometry. Both update methods do nothing
 * until OnApplyTemplate has found the three template parts. Pointer enter and exit on the wedge
 * run short storyboards that enlarge and shift it, then put it back.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Path = Microsoft.UI.Xaml.Shapes.Path;
using System;
using Windows.Foundation;

namespace IxreVex.Client.WinUI.Controls;

public sealed class CustomPieChart : Control
{
    /// <summary>
    /// Template parts; they stay null until OnApplyTemplate finds them, and both update methods
    /// return early while any of the three is null.
    /// </summary>
    private Path? _progressWedge;
    private ArcSegment? _progressArc;
    private LineSegment? _arcStartPoint;
    /// <summary>
    /// Only the hover storyboard is kept so the next enter or exit can stop it; the revert
    /// storyboard is not stored.
    /// </summary>
    private Storyboard? _hoverStoryboard;

    public CustomPieChart()
    {
        // DefaultStyleKey lets the default style for this type supply the template; the 10 by 10
        // local size matches the 10-pixel floor used when the geometry is computed.
        DefaultStyleKey = typeof(CustomPieChart);
        SizeChanged += CustomPieChart_SizeChanged;
        Width = 10;
        Height = 10;
    }

    /// <summary>
    /// A resize reruns the progress animation so the arc is recomputed from the new ActualWidth and
    /// ActualHeight.
    /// </summary>
    private void CustomPieChart_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateProgressArc();
    }

    public double AnimatedProgress
    {
        get => (double)GetValue(AnimatedProgressProperty);
        set => SetValue(AnimatedProgressProperty, value);
    }

    /// <summary>
    /// Value actually drawn: the progress animation drives it, and every change redraws the
    /// geometry with the new fraction.
    /// </summary>
    public static readonly DependencyProperty AnimatedProgressProperty =
        DependencyProperty.Register(nameof(AnimatedProgress), typeof(double), typeof(CustomPieChart), new PropertyMetadata(0.0, OnAnimatedProgressChanged));

    private static void OnAnimatedProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as CustomPieChart;
        control?.UpdateArcGeometry((double)e.NewValue);
    }

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    /// <summary>
    /// Target fraction, clamped to 0..1 when used; the default of 1 draws an almost closed circle.
    /// </summary>
    public static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register(nameof(Progress), typeof(double), typeof(CustomPieChart), new PropertyMetadata(1.0, OnProgressChanged));

    private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as CustomPieChart;
        control?.UpdateProgressArc();
    }

    public double OuterCircleWidth
    {
        get => (double)GetValue(OuterCircleWidthProperty);
        set => SetValue(OuterCircleWidthProperty, value);
    }

    /// <summary>
    /// Ring thickness used to size the inner ellipse, clamped between 1 and half the chart size
    /// when applied.
    /// </summary>
    public static readonly DependencyProperty OuterCircleWidthProperty =
        DependencyProperty.Register(nameof(OuterCircleWidth), typeof(double), typeof(CustomPieChart), new PropertyMetadata(1.0, OnOuterCircleWidthChanged));

    private static void OnOuterCircleWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as CustomPieChart;
        control?.UpdateProgressArc();
    }

    public Brush ProgressBrush
    {
        get => (Brush)GetValue(ProgressBrushProperty);
        set => SetValue(ProgressBrushProperty, value);
    }

    /// <summary>
    /// The default brush is created once in the metadata and shared by every instance that does not
    /// set its own.
    /// </summary>
    public static readonly DependencyProperty ProgressBrushProperty =
        DependencyProperty.Register(nameof(ProgressBrush), typeof(Brush), typeof(CustomPieChart), new PropertyMetadata(new SolidColorBrush(Colors.Blue)));

    public string ProgressTooltipText
    {
        get => (string)GetValue(ProgressTooltipTextProperty);
        set => SetValue(ProgressTooltipTextProperty, value);
    }

    public static readonly DependencyProperty ProgressTooltipTextProperty =
        DependencyProperty.Register(nameof(ProgressTooltipText), typeof(string), typeof(CustomPieChart), new PropertyMetadata(string.Empty));

    public string FreeSpaceTooltipText
    {
        get => (string)GetValue(FreeSpaceTooltipTextProperty);
        set => SetValue(FreeSpaceTooltipTextProperty, value);
    }

    public static readonly DependencyProperty FreeSpaceTooltipTextProperty =
        DependencyProperty.Register(nameof(FreeSpaceTooltipText), typeof(string), typeof(CustomPieChart), new PropertyMetadata(string.Empty));

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Direct casts: a missing part gives null and disables drawing, while a part of another
        // type throws.
        _progressWedge = (Path)GetTemplateChild("ProgressWedge");
        _progressArc = (ArcSegment)GetTemplateChild("ProgressArc");
        _arcStartPoint = (LineSegment)GetTemplateChild("ArcStartPoint");

        // The hover animations address the wedge's RenderTransform as a CompositeTransform, so the
        // template must give it one.
        if (_progressWedge != null)
        {
            _progressWedge.PointerEntered += ProgressWedge_PointerEntered;
            _progressWedge.PointerExited += ProgressWedge_PointerExited;
        }
        // Draws now that the parts exist, since property changes before this point returned
        // without drawing.
        UpdateProgressArc();
    }

    private void ProgressWedge_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        _hoverStoryboard?.Stop();

        _hoverStoryboard = new Storyboard();

        // Grows the wedge by 2 percent and moves it 3 pixels up and left, over 0.2 s.
        var scaleXAnimation = new DoubleAnimation
        {
            To = 1.02,
            Duration = TimeSpan.FromSeconds(0.2),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(scaleXAnimation, _progressWedge);
        Storyboard.SetTargetProperty(scaleXAnimation, "(UIElement.RenderTransform).(CompositeTransform.ScaleX)");

        var scaleYAnimation = new DoubleAnimation
        {
            To = 1.02,
            Duration = TimeSpan.FromSeconds(0.2),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(scaleYAnimation, _progressWedge);
        Storyboard.SetTargetProperty(scaleYAnimation, "(UIElement.RenderTransform).(CompositeTransform.ScaleY)");

        var translateXAnimation = new DoubleAnimation
        {
            To = -3,
            Duration = TimeSpan.FromSeconds(0.2),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(translateXAnimation, _progressWedge);
        Storyboard.SetTargetProperty(translateXAnimation, "(UIElement.RenderTransform).(CompositeTransform.TranslateX)");

        var translateYAnimation = new DoubleAnimation
        {
            To = -3,
            Duration = TimeSpan.FromSeconds(0.2),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(translateYAnimation, _progressWedge);
        Storyboard.SetTargetProperty(translateYAnimation, "(UIElement.RenderTransform).(CompositeTransform.TranslateY)");

        _hoverStoryboard.Children.Add(scaleXAnimation);
        _hoverStoryboard.Children.Add(scaleYAnimation);
        _hoverStoryboard.Children.Add(translateXAnimation);
        _hoverStoryboard.Children.Add(translateYAnimation);

        _hoverStoryboard.Begin();
    }

    private void ProgressWedge_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        _hoverStoryboard?.Stop();

        // With no From values, each reset animation starts from whatever the transform holds and
        // ends at scale 1, offset 0.
        var revertStoryboard = new Storyboard();

        var scaleXResetAnimation = new DoubleAnimation
        {
            To = 1,
            Duration = TimeSpan.FromSeconds(0.2),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(scaleXResetAnimation, _progressWedge);
        Storyboard.SetTargetProperty(scaleXResetAnimation, "(UIElement.RenderTransform).(CompositeTransform.ScaleX)");

        var scaleYResetAnimation = new DoubleAnimation
        {
            To = 1,
            Duration = TimeSpan.FromSeconds(0.2),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(scaleYResetAnimation, _progressWedge);
        Storyboard.SetTargetProperty(scaleYResetAnimation, "(UIElement.RenderTransform).(CompositeTransform.ScaleY)");

        var translateXResetAnimation = new DoubleAnimation
        {
            To = 0,
            Duration = TimeSpan.FromSeconds(0.2),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(translateXResetAnimation, _progressWedge);
        Storyboard.SetTargetProperty(translateXResetAnimation, "(UIElement.RenderTransform).(CompositeTransform.TranslateX)");

        var translateYResetAnimation = new DoubleAnimation
        {
            To = 0,
            Duration = TimeSpan.FromSeconds(0.2),
            EnableDependentAnimation = true
        };
        Storyboard.SetTarget(translateYResetAnimation, _progressWedge);
        Storyboard.SetTargetProperty(translateYResetAnimation, "(UIElement.RenderTransform).(CompositeTransform.TranslateY)");

        revertStoryboard.Children.Add(scaleXResetAnimation);
        revertStoryboard.Children.Add(scaleYResetAnimation);
        revertStoryboard.Children.Add(translateXResetAnimation);
        revertStoryboard.Children.Add(translateYResetAnimation);

        revertStoryboard.Begin();
    }

    private void UpdateProgressArc()
    {
        if (_progressArc == null || _arcStartPoint == null || _progressWedge == null)
            return;

        // Out-of-range input is pinned, for example 1.3 becomes 1 and -0.2 becomes 0.
        var validatedProgress = Math.Clamp(Progress, 0, 1);

        // Animates from the value currently drawn, so a new target mid-animation continues from
        // the current position instead of jumping.
        DoubleAnimation animation = new()
        {
            From = AnimatedProgress,
            To = validatedProgress,
            Duration = TimeSpan.FromSeconds(0.5),
            EnableDependentAnimation = true,
            EasingFunction = new CubicEase
            {
                EasingMode = EasingMode.EaseInOut
            },
        };
        // Stores the target as the property's own value once the animation ends, so it is the
        // starting point for the next run.
        animation.Completed += (s, e) =>
        {
            AnimatedProgress = validatedProgress;
        };

        Storyboard storyboard = new();
        storyboard.Children.Add(animation);
        // Targets this control's AnimatedProgress by name; each animated frame reaches
        // UpdateArcGeometry through OnAnimatedProgressChanged.
        Storyboard.SetTarget(animation, this);
        Storyboard.SetTargetProperty(animation, nameof(AnimatedProgress));

        storyboard.Begin();
        // When the drawn value reads 0, as it does before anything has been drawn, the target is
        // written at once so the arc appears immediately.
        if (AnimatedProgress == 0)
        {
            AnimatedProgress = validatedProgress;
        }
    }

    private void UpdateArcGeometry(double progress)
    {
        if (_progressArc == null || _arcStartPoint == null || _progressWedge == null)
            return;

        // A floor of 10 keeps the geometry usable before layout has given the control a real size.
        var width = Math.Max(ActualWidth, 10);
        var height = Math.Max(ActualHeight, 10);

        var size = Math.Min(width, height);
        // For a size of 100, a width of 30 stays 30, 0 becomes 1 and 80 becomes 50.
        var strokeThickness = Math.Clamp(OuterCircleWidth, 1, size / 2);
        var radius = size / 2;
        var x = size / 2;
        var y = size / 2;
        // -90 degrees is the top of the circle because screen y grows downward; for size 100 the
        // start point is (50, 0).
        var startAngle = -90;

        var startX = x + radius * Math.Cos((startAngle * Math.PI) / 180);
        var startY = y + radius * Math.Sin((startAngle * Math.PI) / 180);

        // At progress 1 the sweep is capped just below 360 so the end point differs from the start
        // point, because an arc with identical end points draws nothing. Progress 0.25 gives 90
        // degrees and, for size 100, an end point of (100, 50).
        var angle = Math.Min(360 * progress, 359.99);
        var endAngle = startAngle + angle;
        var endX = x + radius * Math.Cos((endAngle * Math.PI) / 180);
        var endY = y + radius * Math.Sin((endAngle * Math.PI) / 180);

        _arcStartPoint.Point = new Point(startX, startY);
        _progressArc.Point = new Point(endX, endY);
        _progressArc.Size = new Size(radius, radius);
        // A sweep over 180 degrees needs the large-arc flag, or the shorter arc between the same
        // points would be drawn; progress 0.75 gives 270 and sets it.
        _progressArc.IsLargeArc = angle > 180;
        _progressArc.SweepDirection = SweepDirection.Clockwise;

        // Looked up on every redraw; when the template has no such ellipse, only the arc is
        // updated.
        if (GetTemplateChild("InnerEllipse") is Ellipse innerEllipse)
        {
            // For size 100 and thickness 10 the inner ellipse is 80 wide and is placed at 10, 10;
            // a thickness of size/2 shrinks it to 0.
            var innerEllipseSize = size - 2 * Math.Min(strokeThickness, width / 2);
            innerEllipseSize = Math.Max(innerEllipseSize, 0);
            innerEllipse.Width = innerEllipseSize;
            innerEllipse.Height = innerEllipseSize;
            // These attached offsets center it only when its parent is a Canvas.
            Canvas.SetLeft(innerEllipse, (size - innerEllipseSize) / 2);
            Canvas.SetTop(innerEllipse, (size - innerEllipseSize) / 2);
        }
    }
}
