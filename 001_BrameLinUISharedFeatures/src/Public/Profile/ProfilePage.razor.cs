/*
 * Blazor page, routed by user name, that shows that user's public profile. On initialization it
 * reads a stored user identifier and looks up the matching non-deleted local user through a
 * short-lived database context. From that it records whether the viewer counts as signed in and
 * keeps a small model of them. When parameters are set it fetches the public page through the
 * profile facade, once per distinct route name, and flags the not-found case. Rendering picks one
 * state: loading indicator, not-found text, error text, or the header with a two-column layout
 * whose about-me and items sections appear only for approved responses.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.EntityFrameworkCore;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Components.AdminLTE.Content;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Container;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Localization;
using Base.UI.Services.KeyValueStorageService;
using BrameLin.Shared.Features.Public.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Features._Shared;
using BrameLin.UI.Shared.Features.Public.Profile.AboutMe;
using BrameLin.UI.Shared.Features.Public.Profile.Header;
using BrameLin.UI.Shared.Features.Public.Profile.Items;
using BrameLin.UI.Shared.Features.Public.Profile.Profile;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Public.Profile
{
    [Layout(typeof(PublicLayout))]
    [Route("/Public/{UserName}")]
    public class ProfilePage : MgBasePageComponent
    {
        [Inject] private ProfileFacade _profileFacade { get; set; } = null!;
        [Inject] private IKeyValueStorageService _keyValueStorageService { get; set; } = null!;
        [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = null!;
        /// <summary>
        /// A factory rather than a shared context, so the lookup in OnInitializedAsync creates its
        /// own context and disposes it at the end of that method.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> _dbContextFactory { get; set; } = null!;
        
        [Parameter] public string UserName { get; set; } = null!;
        
        /// <summary>
        /// Stays null if GetPage returns null, which renders the error text; after a not-found on a
        /// later name it may still hold the earlier response, but the not-found check renders
        /// first.
        /// </summary>
        private ProfilePageResponse? _publicPageResponse;
        private AppUserModel? _appUserModel;
        private bool _userNotFound;
        /// <summary>
        /// Name the current response was requested for; OnParametersSetAsync compares against it to
        /// avoid refetching on unrelated parameter updates.
        /// </summary>
        private string? _loadedUserName;
        private bool _isSignedIn;
        
        protected override async Task OnInitializedAsync()
        {
            // A missing or non-GUID stored value means signed out with no database query, and
            // _appUserModel stays null.
            if(!Guid.TryParse(await _keyValueStorageService.GetItem<string>("UserIdentifier"), out var userId))
            {
                _isSignedIn = false;
                return;
            }
            
            // get user and check if they're still signed in.
            await using var context = await _dbContextFactory.CreateDbContextAsync();
            
            // Rows marked SyncStatus.Deleted count as absent, so a locally deleted account is
            // treated as signed out.
            var user = await context.Users.FirstOrDefaultAsync(u => u.Id == userId 
                && u.SyncStatus != SyncStatus.Deleted);
            if(user is null)
            {
                _isSignedIn = false;
                return;
            }
            
            // Copy of the fields handed to NbsProfile as AppUserModel.
            _appUserModel = new()
            {
                Id = user.Id,
                UserName = user.UserName,
                FirstName = user.FirstName,
                LastName = user.LastName,
                ProfilePictureUrl = user.ProfilePictureUrl
            };
            
            _isSignedIn = true;
        }

        protected override async Task OnParametersSetAsync()
        {
            // Fetch on the first load, and again when the route gives another user name; other
            // parameter updates never call GetPage again.
            if(IsLoading || UserName != _loadedUserName)
            {
                // Recorded before the fetch, so the next parameter update with the same name skips
                // fetching even if this call throws.
                _loadedUserName = UserName;
                // Reset so a not-found from a previous route name does not carry over to this one.
                _userNotFound = false;
                // Get from server
                try
                {
                    if(string.IsNullOrWhiteSpace(UserName))
                    {
                        // Its message does not contain "not found", so the catch filter below does
                        // not handle it and it leaves the method.
                        throw new InvalidOperationException("UserName is required.");
                    }

                    _publicPageResponse = await _profileFacade.GetPage(UserName);
                }
                catch(Exception e) when (e.Message.Contains("not found", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Matching is on message text, ignoring case: "User Not Found" sets the flag,
                    // while any other exception leaves the method before IsLoading is cleared.
                    _userNotFound = true;
                }

                // Cleared only after a fetch returns or is caught as not-found, so the loading
                // indicator shows until then.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// each must stay unique and unchanged across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title renders in every state, e.g. the localized "Public" then " | alice" for
            // the route /Public/alice.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, _l["Public"]);
                title.AddContent(3, " | ");
                title.AddContent(4, UserName);
            }));
            builder.CloseComponent();

            // Checks run in priority order (loading, then not-found, then a null response), and
            // each returns early so only one state renders.
            if(IsLoading)
            {
                builder.OpenComponent<MgLoadingIndicator>(5);
                builder.AddComponentParameter(6, "Parent", this);
                builder.CloseComponent();
                return;
            }

            if(_userNotFound)
            {
                builder.OpenElement(7, "p");
                builder.AddContent(8, _l["This user either does not exist, or has not permitted public viewing of their list."]);
                builder.CloseElement();
                return;
            }

            // Reached when loading is done, the name was not flagged as not found and no response
            // exists.
            if(_publicPageResponse is null)
            {
                builder.OpenElement(9, "p");
                builder.AddContent(10, _l["There was an error retrieving the public page for this user."]);
                builder.CloseElement();
                return;
            }

            // Header always takes names from the response, not from the signed-in viewer's model.
            builder.OpenComponent<NbsHeader>(11);
            builder.AddComponentParameter(12, "TestId", "PageHeader");
            builder.AddComponentParameter(13, "FirstName", _publicPageResponse.FirstName);
            builder.AddComponentParameter(14, "LastName", _publicPageResponse.LastName);
            builder.AddComponentParameter(15, "Parent", this);
            builder.CloseComponent();

            builder.OpenComponent<BuiContent>(16);
            builder.AddComponentParameter(17, "Parent", this);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<BuiContainer>(19);
                content.AddComponentParameter(20, "IsFullWidth", true);
                content.AddComponentParameter(21, "Parent", this);
                content.AddAttribute(22, "ChildContent", (RenderFragment)(container =>
                {
                    container.OpenComponent<BuiRow>(23);
                    container.AddComponentParameter(24, "Parent", this);
                    container.AddAttribute(25, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<BuiColumn>(26);
                        // Width 4 here and 8 on the second column fill the 12-unit Bootstrap row
                        // on large screens.
                        row.AddComponentParameter(27, "SizeColumnGroupings", new List<SizeColumnGrouping> { new SizeColumnGrouping(Size.Large, 4) });
                        row.AddComponentParameter(28, "Parent", this);
                        row.AddAttribute(29, "ChildContent", (RenderFragment)(column =>
                        {
                            column.OpenComponent<NbsProfile>(30);
                            column.AddComponentParameter(31, "UserName", UserName);
                            column.AddComponentParameter(32, "ProfilePictureUrl", _publicPageResponse.ProfilePictureUrl);
                            column.AddComponentParameter(33, "FirstName", _publicPageResponse.FirstName);
                            column.AddComponentParameter(34, "LastName", _publicPageResponse.LastName);
                            column.AddComponentParameter(35, "Items", _publicPageResponse.Items);
                            column.AddComponentParameter(36, "IsFollowing", _publicPageResponse.IsFollowing);
                            column.AddComponentParameter(37, "IsApproved", _publicPageResponse.IsApproved);
                            // Both values come from OnInitializedAsync; AppUserModel is null
                            // whenever IsSignedIn is false.
                            column.AddComponentParameter(38, "IsSignedIn", _isSignedIn);
                            column.AddComponentParameter(39, "AppUserModel", _appUserModel);
                            column.AddComponentParameter(40, "Parent", this);
                            column.CloseComponent();

                            // An unapproved response shows only the profile card in this column,
                            // without the about-me text.
                            if(_publicPageResponse.IsApproved)
                            {
                                column.OpenComponent<NbsAboutMe>(41);
                                column.AddComponentParameter(42, "AboutMe", _publicPageResponse.AboutMe);
                                column.AddComponentParameter(43, "Parent", this);
                                column.CloseComponent();
                            }
                        }));
                        row.CloseComponent();
                        // Whitespace between the two columns, kept as markup content.
                        row.AddMarkupContent(44, "\r\n                ");
                        row.OpenComponent<BuiColumn>(45);
                        row.AddComponentParameter(46, "SizeColumnGroupings", new List<SizeColumnGrouping> { new SizeColumnGrouping(Size.Large, 8) });
                        row.AddComponentParameter(47, "Parent", this);
                        row.AddAttribute(48, "ChildContent", (RenderFragment)(column =>
                        {
                            // When not approved the right column renders empty, so the item list
                            // and tags are not shown.
                            if(_publicPageResponse.IsApproved)
                            {
                                column.OpenComponent<NbsItems>(49);
                                column.AddComponentParameter(50, "UserName", UserName);
                                column.AddComponentParameter(51, "FirstName", _publicPageResponse.FirstName);
                                column.AddComponentParameter(52, "LastName", _publicPageResponse.LastName);
                                column.AddComponentParameter(53, "Tags", _publicPageResponse.Tags);
                                column.AddComponentParameter(54, "Items", _publicPageResponse.Items);
                                column.AddComponentParameter(55, "Parent", this);
                                column.CloseComponent();
                            }
                        }));
                        row.CloseComponent();
                    }));
                    container.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
