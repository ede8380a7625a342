namespace Base.UI.Services.InternalApiBaseService.Dtos;

/// <summary>
/// An RFC 7807 problem response; its title is the message shown to the user.
/// </summary>
public class RFC7807Payload
{
    public string? Title { get; set; }
}
