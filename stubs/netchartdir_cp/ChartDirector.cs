// Stand-in for the ChartDirector chart library (assembly netchartdir_cp, namespace ChartDirector): the
// chart, its axes, layers and legend, and the WinForms chart viewer with its viewport, as the project's
// MultilineChart calls them. It keeps what it is told and maps the viewport linearly onto each axis'
// full range; it draws nothing.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ChartDirector
{
    /// <summary>
    /// Keeps what the chart and the viewer are told and draws nothing. An axis gets its scale only
    /// from syncLinearAxisWithViewPort, which maps the viewport linearly onto the full range set
    /// for that id, and updateViewPort only raises ViewPortChanged.
    /// </summary>
    public static class Chart
    {
        public static void setLicenseCode(string licenseCode) { }

        /// <summary>The part of the array from start, at most length items long.</summary>
        public static Array arraySlice(Array data, int start, int length)
        {
            start = Math.Max(0, Math.Min(start, data.Length));
            length = Math.Max(0, Math.Min(length, data.Length - start));
            var slice = Array.CreateInstance(data.GetType().GetElementType(), length);
            Array.Copy(data, start, slice, 0, length);
            return slice;
        }
    }

    public class BaseChart
    {
        private readonly int _Width;
        private readonly int _Height;

        public BaseChart(int width, int height) { _Width = width; _Height = height; }

        public int getWidth() { return _Width; }
        public int getHeight() { return _Height; }
    }

    public class XYChart : BaseChart
    {
        private readonly Axis _XAxis = new Axis();
        private readonly Axis _YAxis = new Axis();

        public XYChart(int width, int height, int bgColor, int edgeColor, int raisedEffect) : base(width, height) { }

        public void setPlotArea(int x, int y, int width, int height, int bgColor, int altBgColor, int edgeColor, int hGridColor, int vGridColor) { }
        public void setClipping(int margin) { }
        public LegendBox addLegend(int x, int y, bool vertical, string font, double fontSize) { return new LegendBox(); }

        public LineLayer addLineLayer2() { return new LineLayer(); }
        public AreaLayer addAreaLayer(double[] data, int color) { return new AreaLayer(); }

        /// <summary>
        /// Gives back the below color unchanged, unlike ChartDirector, whose zone color switches to
        /// the above color at the threshold.
        /// </summary>
        public int yZoneColor(double threshold, int belowColor, int aboveColor) { return belowColor; }
        public Axis xAxis() { return _XAxis; }
        public Axis yAxis() { return _YAxis; }
    }

    public class Axis
    {
        private double _MinValue;
        private double _MaxValue;

        public double getMinValue() { return _MinValue; }
        public double getMaxValue() { return _MaxValue; }

        internal void SetScale(double minValue, double maxValue) { _MinValue = minValue; _MaxValue = maxValue; }
        public void setRounding(bool roundMin, bool roundMax) { }
        public void setDateScale2(DateTime lowerLimit, DateTime upperLimit, string[] labels) { }
        public void setTitle(string text, string font, double fontSize) { }
        public void setTickDensity(int tickSpacing) { }
        public void setLabelFormat(string formatString) { }
        public void setLabelStyle(string font, double fontSize, int fontColor, double fontAngle) { }
    }

    public class LegendBox
    {
        public void setBackground(int color) { }
        public void setRoundedCorners() { }
    }

    public class Layer
    {
        public void setXData(DateTime[] data) { }
    }

    public class LineLayer : Layer
    {
        public void setLineWidth(int width) { }
        public void addDataSet(double[] data, int color, string name) { }
    }

    public class AreaLayer : Layer
    {
        public void setBorderColor(int color) { }
    }

    public enum WinChartMouseUsage { Default, ScrollOnDrag, ZoomIn, ZoomOut }

    public enum WinChartDirection { Horizontal }

    public class WinViewPortEventArgs : EventArgs
    {
        public WinViewPortEventArgs(bool needUpdateChart) { NeedUpdateChart = needUpdateChart; }
        public bool NeedUpdateChart { get; }
    }

    public delegate void WinViewPortEventHandler(object sender, WinViewPortEventArgs e);

    public class WinChartViewer : Control
    {
        private readonly Dictionary<string, double[]> _FullRanges = new Dictionary<string, double[]>();

        public event WinViewPortEventHandler ViewPortChanged;

        public BaseChart Chart { get; set; }
        public double ViewPortLeft { get; set; }
        public double ViewPortTop { get; set; }
        public double ViewPortWidth { get; set; } = 1;
        public double ViewPortHeight { get; set; } = 1;
        public double ZoomInWidthLimit { get; set; }
        public WinChartMouseUsage MouseUsage { get; set; }
        public WinChartDirection ZoomDirection { get; set; }
        public WinChartDirection ScrollDirection { get; set; }
        public Cursor ScrollCursor { get; set; }

        public void setFullRange(string id, double minValue, double maxValue)
        {
            _FullRanges[id] = new[] { minValue, maxValue };
        }

        /// <summary>The axis value at a viewport ratio (0 is the low end of the full range).</summary>
        public double getValueAtViewPort(string id, double ratio)
        {
            var range = FullRange(id);
            return range[0] + ratio * (range[1] - range[0]);
        }

        public double getViewPortAtValue(string id, double value)
        {
            var range = FullRange(id);
            return range[1] == range[0] ? 0 : (value - range[0]) / (range[1] - range[0]);
        }

        /// <summary>Scales the axis to the part of the full range the viewport shows.</summary>
        public void syncLinearAxisWithViewPort(string id, Axis axis)
        {
            if (id == "x")
                axis.SetScale(getValueAtViewPort(id, ViewPortLeft), getValueAtViewPort(id, ViewPortLeft + ViewPortWidth));
            else
                axis.SetScale(getValueAtViewPort(id, 1 - ViewPortTop - ViewPortHeight), getValueAtViewPort(id, 1 - ViewPortTop));
        }

        public void updateViewPort(bool needUpdateChart, bool needUpdateImageMap)
        {
            ViewPortChanged?.Invoke(this, new WinViewPortEventArgs(needUpdateChart));
        }

        private double[] FullRange(string id)
        {
            return _FullRanges.TryGetValue(id, out var range) ? range : new double[] { 0, 1 };
        }
    }
}
