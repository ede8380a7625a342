/*
 * Response body for a follower sync, carrying follower records, the Guids of deleted followers and
 * user records, with both record types deriving from SyncableDto. Followers is required, so an
 * object initializer must set it; the other two lists start empty when left unset.
 */
using System;
using System.Collections.Generic;

namespace BrameLin.Shared.Features.Sync.Contracts.Follower.Responses;

public record SyncResponse
{
    public required List<FollowerDto> Followers { get; set; } = [];

    public List<Guid> DeletedFollowerIds { get; set; } = [];

    public List<UserDto> Users { get; set; } = [];

    /// <summary>
    /// Each follower entry links two user Guids, the one being followed and the follower, plus an
    /// approval flag.
    /// </summary>
    public record FollowerDto : SyncableDto
    {
        public required Guid BeingFollowedUserId { get; set; }

        public required Guid FollowerUserId { get; set; }

        public required bool IsApproved { get; set; }
    }

    public record UserDto : SyncableDto
    {
        public required string UserName { get; set; }

        public required string Email { get; set; }

        public required string FirstName { get; set; }

        public required string LastName { get; set; }

        public required DateTime Created { get; set; }

        public required DateTime LastActive { get; set; }

        public required bool Archived { get; set; }

        /// <summary>
        /// ArchivedSince is nullable while Archived is a required bool, and the type itself does
        /// not tie the two together.
        /// </summary>
        public DateTime? ArchivedSince { get; set; }

        public DateOnly? Birthday { get; set; }

        public string? Address { get; set; }

        public string? PhoneNumber { get; set; }

        public required bool AllowPublicLink { get; set; }

        public required bool ApproveFollowers { get; set; }

        public required bool HideFromSearch { get; set; }

        public required bool HideItemUpdates { get; set; }

        public required bool HidePurchasedItems { get; set; }

        public required bool HideAge { get; set; }

        public required bool ReceiveEmailNotifications { get; set; }

        public required bool AgreeToMarketingCommunications { get; set; }

        public required bool AgreeToTermsOfUseAndPrivacyPolicy { get; set; }

        public string? ProfilePictureUrl { get; set; }

        /// <summary>
        /// Free-form string key/value pairs that default to an empty dictionary rather than null
        /// when not set.
        /// </summary>
        public Dictionary<string, string> AdditionalInformation { get; set; } = [];

        public List<string> StockingFillers { get; set; } = [];
    }
}
