/*
 * Defines the data returned for a page of purchased items, where each item carries its own
 * embedded user record alongside its name and row version.
 */
namespace BrameLin.Shared.Features.Item.Purchased.Contracts.Responses;

public record PurchasedPageResponse
{
    public required IReadOnlyList<Item> Items { get; init; }

    public record Item
    {
        public required Guid Id { get; set; }

        public required string Name { get; set; }

        /// <summary>
        /// Nests the user's id, username, first and last name directly in each item, so the same
        /// user repeats across items.
        /// </summary>
        public required UserDto User { get; set; }

        public required IReadOnlyList<byte> RowVersion { get; set; }

        public record UserDto
        {
            public required Guid Id { get; set; }

            public required string UserName { get; set; }

            public required string FirstName { get; set; }

            public required string LastName { get; set; }
        }
    }
}
