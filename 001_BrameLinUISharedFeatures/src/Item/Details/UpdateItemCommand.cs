/*
 * The change sent for one item; it has the same fields as the details form, with tags as ids and
 * images and links as wrapped address strings.
 */
namespace BrameLin.UI.Shared.Features.Item.Details;

public record UpdateItemCommand
{
    /// <summary>
    /// A null name keeps the item's current name.
    /// </summary>
    public string? Name { get; set; }
    public string? Details { get; set; }
    public List<LinkDto> Images { get; set; } = [];
    public List<LinkDto> Links { get; set; } = [];
    public List<Guid> Tags { get; set; } = [];
    public bool? IsPrivate { get; set; }
    public bool? AllowMultiplePurchases { get; set; }

    public record LinkDto
    {
        public string? Link { get; set; }
    }
}
