/*
 * Request record for creating a tag, needing only a validated name.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.UI.Shared.Features.Item.Mine;

public record CreateTagCommand
{
    [Required]
    public required string Name { get; set; }
}
