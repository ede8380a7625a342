namespace Base.UI.Components.Bootstrap.Utilities.Spacing;

/// <summary>
/// Builds a Bootstrap spacing utility class as property, side, optional breakpoint, then size. For
/// example, Margin, Top, Two, MD gives "mt-md-2", and Padding, All, Zero gives "p-0".
/// </summary>
public class Spacing(
    SpacingProperty property,
    Side side,
    Size size,
    Breakpoint? breakpoint = null)
{
    public SpacingProperty Property { get; init; } = property;

    public Side Side { get; init; } = side;

    public Size Size { get; init; } = size;

    public Breakpoint? Breakpoint { get; init; } = breakpoint;

    /// <summary>
    /// Recomputed on every read. Any enum value not listed below throws NotImplementedException
    /// here, so a bad value fails when the component renders.
    /// </summary>
    public string Class
    {
        get
        {
            // The first character of the class should be the spacing property
            var classString = Property switch
            {
                SpacingProperty.Margin => "m",
                SpacingProperty.Padding => "p",
                _ => throw new NotImplementedException()
            };

            // The second character of the class should indicate the side of the element that spacing is being applied to (i.e. top or left)
            classString += Side switch
            {
                Side.Top => "t",
                Side.Bottom => "b",
                Side.Left => "l",
                Side.Right => "r",
                Side.X => "x",
                Side.Y => "y",
                Side.All => "",
                _ => throw new NotImplementedException()
            };

            // Finally, apply breakpoints if they are defined
            if (Breakpoint.HasValue)
            {
                // The enum members are fully qualified because the Breakpoint property hides the
                // Breakpoint type inside this class.
                classString += Breakpoint switch
                {
                    Utilities.Spacing.Breakpoint.SM => "-sm",
                    Utilities.Spacing.Breakpoint.MD => "-md",
                    Utilities.Spacing.Breakpoint.LG => "-lg",
                    Utilities.Spacing.Breakpoint.XL => "-xl",
                    _ => throw new NotImplementedException()
                };
            }

            // Then add a dash to the end of the string to start describing the size
            classString += Size switch
            {
                Size.Zero => "-0",
                Size.One => "-1",
                Size.Two => "-2",
                Size.Three => "-3",
                Size.Four => "-4",
                Size.Five => "-5",
                Size.Auto => "-auto",
                _ => throw new NotImplementedException()
            };

            return classString;
        }
    }
}
