/*
 * One row of the purchased items list: an item's id and name with a user's id, optional user name,
 * and first and last names.
 */
namespace BrameLin.UI.Shared.Features.Item.Purchased;

public record ItemListItem
{
    public required Guid Id { get; set; }

    public required string Name { get; set; }

    public required UserDto User { get; set; }

    public record UserDto
    {
        public required Guid Id { get; set; }
        public string? UserName { get; set; }
        public required string FirstName { get; set; }
        public required string LastName { get; set; }
    }
}
