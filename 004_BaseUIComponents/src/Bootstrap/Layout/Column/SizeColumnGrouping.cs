using System.Text;

namespace Base.UI.Components.Bootstrap.Layout.Column;

public class SizeColumnGrouping(Size size, int columns)
{
    public Size Size { get; set; } = size;

    public int Columns { get; set; } = columns;

    public override string ToString()
    {
        var output = new StringBuilder();

        // Base "col" to start the class
        output.Append("col");

        // If this is NOT for all devices, then add the "-{sizing}" class
        switch (Size)
        {
            // Each breakpoint case appends its infix, then jumps to the All case to append the
            // column count. For example, Large with 4 gives "col-lg-4". Bootstrap 4 has no "xs"
            // infix: its extra small columns are the plain ones, so ExtraSmall with 3 gives "col-3".
            case Size.ExtraSmall:
                goto case Size.All;
            case Size.Small:
                output.Append("-sm");
                goto case Size.All;
            case Size.Medium:
                output.Append("-md");
                goto case Size.All;
            case Size.Large:
                output.Append("-lg");
                goto case Size.All;
            case Size.ExtraLarge:
                output.Append("-xl");
                goto case Size.All;
            // Out-of-range counts are clamped, so 0 gives "col-1" and 15 gives "col-12". All with
            // 6 gives "col-6".
            case Size.All:
                // Add the number of columns, clamped between 1 to 12
                output.Append($"-{Math.Clamp(Columns, 1, 12)}");
                break;
            default:
                throw new NotImplementedException();
        }

        return output.ToString();
    }
}
