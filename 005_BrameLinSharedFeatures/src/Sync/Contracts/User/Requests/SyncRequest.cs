using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Sync.Contracts.User.Requests;

public record SyncRequest
{
    // List of user IDs and their row versions to determine which users were modified on the client
    public required List<LocalUserDto> LocalUsers { get; set; } = [];

    public record LocalUserDto
    {
        public required Guid Id { get; set; }
        /// <summary>
        /// The required modifier forces a value at construction, but an empty array still passes.
        /// </summary>
        public required byte[] RowVersion { get; set; }
    }
}
