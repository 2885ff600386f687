/*
 * Lays children out left to right in rows that wrap at the available width, centring each row
 * horizontally and the whole block of rows vertically. Measure and arrange both call BuildRows,
 * which groups the children by their desired sizes into Row records holding each item's offset and
 * width plus the row height. Measure reports the widest row and the summed heights, and arrange
 * re-runs the same grouping at the final width before placing items. Children must be measured
 * before BuildRows runs, because it reads DesiredSize.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxroVex.Controls;

public class CenteredWrapPanel : Panel
{
    protected override Size MeasureOverride(Size availableSize)
    {
        foreach (UIElement child in InternalChildren)
        {
            // Unbounded measuring makes DesiredSize each child's natural size, margins included,
            // so wrapping is decided here and not by the children.
            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        List<Row> rows = BuildRows(availableSize.Width);
        double width = 0;
        double height = 0;

        foreach (Row row in rows)
        {
            width = Math.Max(width, row.ContentWidth);
            height += row.Height;
        }

        // This height still includes the last row's bottom margin; arrange drops it before
        // centring.
        return new Size(width, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        List<Row> rows = BuildRows(finalSize.Width);
        double contentHeight = 0;

        foreach (Row row in rows)
        {
            contentHeight += row.Height;
        }

        if (rows.Count > 0)
        {
            contentHeight -= rows[^1].BottomMargin;
        }

        // Example: a final height of 300 and a content height of 200 start the first row at y =
        // 50; content taller than the panel starts at 0 instead of a negative offset.
        double y = finalSize.Height > contentHeight ? (finalSize.Height - contentHeight) / 2 : 0;

        foreach (Row row in rows)
        {
            // Each row is centred on its own, e.g. a final width of 300 and a content width of 200
            // give x = 50.
            double x = finalSize.Width > row.ContentWidth ? (finalSize.Width - row.ContentWidth) / 2 : 0;

            foreach ((UIElement child, double offset, double width) in row.Items)
            {
                // Each slot is the item's desired width by the full row height, so shorter items
                // sit in that height according to their own alignment.
                child.Arrange(new Rect(x + offset, y, width, row.Height));
            }

            y += row.Height;
        }

        return finalSize;
    }

    private List<Row> BuildRows(double maxWidth)
    {
        List<Row> rows = [];
        Row current = new();

        foreach (UIElement child in InternalChildren)
        {
            Size size = child.DesiredSize;
            Thickness margin = child is FrameworkElement element ? element.Margin : default;

            // A row wraps only when it already has an item, so an element wider than maxWidth
            // still gets a row of its own; with infinite width everything stays on one row. The
            // candidate's right margin is left out, as in ContentWidth, so a measured width fits.
            if (current.Items.Count > 0 && !double.IsInfinity(maxWidth) && current.Width + size.Width - margin.Right > maxWidth)
            {
                rows.Add(current);
                current = new Row();
            }

            current.Add(child, size.Width, size.Height, margin.Right, margin.Bottom);
        }

        if (current.Items.Count > 0)
        {
            rows.Add(current);
        }

        return rows;
    }

    private sealed class Row
    {
        /// <summary>
        /// Running sum of the desired widths added so far, margins included; it also gives the next
        /// item's offset.
        /// </summary>
        public double Width;
        public double Height;
        public double LastRightMargin;
        public double BottomMargin;
        public readonly List<(UIElement Child, double Offset, double Width)> Items = [];

        public void Add(UIElement child, double width, double height, double rightMargin, double bottomMargin)
        {
            // The offset is the width before this item, e.g. widths 40 and 60 give offsets 0 and
            // 40.
            Items.Add((child, Width, width));
            Width += width;
            // The bottom margin kept is that of the item that sets the row height.
            if (height >= Height)
                BottomMargin = bottomMargin;
            Height = Math.Max(Height, height);
            LastRightMargin = rightMargin;
        }

        /// <summary>
        /// Drops only the trailing right margin so a row is centred on its visible content; clamped
        /// so it never goes negative.
        /// </summary>
        public double ContentWidth => Math.Max(0, Width - LastRightMargin);
    }
}
