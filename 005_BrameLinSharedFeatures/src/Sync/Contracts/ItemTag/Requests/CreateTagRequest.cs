/*
 * Holds a new tag's required name on top of SyncableDto's members.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests;

public record CreateTagRequest : SyncableDto
{
    [Required]
    public required string Name { get; set; }
}
