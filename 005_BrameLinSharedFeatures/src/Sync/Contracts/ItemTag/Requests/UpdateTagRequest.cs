/*
 * Request body carrying a tag's new name, which validation rejects when null or empty.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests;

public record UpdateTagRequest
{
    [Required]
    public required string Name { get; set; }
}
