/*
 * The payload sent to the facade to rename an existing tag.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.UI.Shared.Features.Item.Mine;

public record UpdateTagCommand
{
    [Required]
    public required string Name { get; set; }
}
