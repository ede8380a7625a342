/*
 * Payload for user sync: full user records go in Users, while removed users are sent only as ids
 * in DeletedUserIds. In the nested UserDto, Id, RowVersion and both names are required, and most
 * profile and privacy fields are nullable, so a record can leave any of them unset.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.User.Responses;

public record SyncResponse
{
	public required List<UserDto> Users { get; set; }
	public required List<Guid> DeletedUserIds { get; set; }

	/// <summary>
	/// This constructor starts both lists empty, but since it does not set required members,
	/// callers must still assign Users and DeletedUserIds in an object initializer.
	/// </summary>
	public SyncResponse()
	{
		Users = [];
		DeletedUserIds = [];
	}

	public record UserDto
	{
		public required Guid Id { get; set; }
		public required byte[] RowVersion { get; set; }
		public string? UserName { get; set; }
		public string? Email { get; set; }
		public required string FirstName { get; set; }
		public required string LastName { get; set; }
        public DateTime? Created { get; set; }
		public DateTime? LastActive { get; set; }
		public bool? Archived { get; set; }
		public DateTime? ArchivedSince { get; set; }
		public DateOnly? Birthday { get; set; }
	    public string? Address { get; set; }
		public string? PhoneNumber { get; set; }
		public bool? AllowPublicLink { get; set; }
		public bool? ApproveFollowers { get; set; }
		public bool? HideFromSearch { get; set; }
		public bool? HideItemUpdates { get; set; }
		public bool? HidePurchasedItems { get; set; }
		public bool? HideAge { get; set; }
		public bool? ReceiveEmailNotifications { get; set; }
		public bool? AgreeToMarketingCommunications { get; set; }
		public bool? AgreeToTermsOfUseAndPrivacyPolicy { get; set; }
		public string? ProfilePictureUrl { get; set; }
        public Dictionary<string, string>? AdditionalInformation { get; set; }
        public List<string>? StockingFillers { get; set; }

        /// <summary>
        /// Starts both collections empty so callers can add entries without first checking for
        /// null.
        /// </summary>
        public UserDto()
        {
			AdditionalInformation = [];
			StockingFillers = [];
        }
    }
}
