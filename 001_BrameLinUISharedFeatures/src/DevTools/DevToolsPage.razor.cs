using Base.UI.Components.AdminLTE.Content;
using Base.UI.Components.AdminLTE.ContentHeader;
using Base.UI.Components.Bootstrap.Components.Breadcrumb;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Container;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.Complex.NotAuthorized;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.Headings;
using Base.UI.Components.MivoTor.NotFound;
using Base.UI.Icons.FontAwesomeIcon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrameLin.UI.Shared.Localization;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Persistence;
using Microsoft.Extensions.Localization;

namespace BrameLin.UI.Shared.Features.DevTools
{
  [Route("/DevTools")]
  [Layout(typeof(MainLayout))]
  public class DevToolsPage : MgBaseComponent
  {
    #region Variables

    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; } = null!;

    [Inject]
    private IDatabaseOrchestrator _databaseOrchestrator { get; set; } = null!;

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
#if DEBUG
      var isDebugBuild = true;
#else
      var isDebugBuild = false;
#endif

      builder.OpenComponent<PageTitle>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
      {
        titleBuilder.AddContent(2, (string)_l["Development Tools"]);
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(3, "\r\n\r\n");

      builder.OpenComponent<AuthorizeView>(4);
      builder.AddComponentParameter(5, "Roles", "Standard");
      builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
      {
        if (isDebugBuild)
        {
          authorizedBuilder.OpenComponent<BuiContentHeader>(7);
          authorizedBuilder.AddComponentParameter(8, "Parent", this);
          authorizedBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(headerBuilder =>
          {
            headerBuilder.OpenComponent<BuiRow>(10);
            headerBuilder.AddComponentParameter(11, "Parent", this);
            headerBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(rowBuilder =>
            {
              rowBuilder.OpenComponent<BuiColumn>(13);
              rowBuilder.AddComponentParameter(14, "Parent", this);
              rowBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(columnBuilder =>
              {
                columnBuilder.OpenComponent<MgLevel1Heading>(16);
                columnBuilder.AddComponentParameter(17, "Text", (string)_l["Development Tools"]);
                columnBuilder.AddComponentParameter(18, "TestId", "DevToolsPageHeading");
                columnBuilder.AddComponentParameter(19, "Parent", this);
                columnBuilder.CloseComponent();
              }));
              rowBuilder.CloseComponent();
              rowBuilder.AddMarkupContent(20, "\r\n                    ");
              rowBuilder.OpenComponent<BuiColumn>(21);
              rowBuilder.AddComponentParameter(22, "Parent", this);
              rowBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(columnBuilder =>
              {
                var parentPages = new Dictionary<string, string> { { _l["Home"], "/" } };
                columnBuilder.OpenComponent<BuiBreadcrumb>(24);
                columnBuilder.AddComponentParameter(25, "ParentPages", parentPages);
                columnBuilder.AddComponentParameter(26, "CurrentPageName", (string)_l["Development Tools"]);
                columnBuilder.AddComponentParameter(27, "Parent", this);
                columnBuilder.CloseComponent();
              }));
              rowBuilder.CloseComponent();
            }));
            headerBuilder.CloseComponent();
          }));
          authorizedBuilder.CloseComponent();

          authorizedBuilder.OpenComponent<BuiContent>(28);
          authorizedBuilder.AddComponentParameter(29, "Parent", this);
          authorizedBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(contentBuilder =>
          {
            contentBuilder.OpenComponent<BuiContainer>(31);
            contentBuilder.AddComponentParameter(32, "IsFullWidth", true);
            contentBuilder.AddComponentParameter(33, "Parent", this);
            contentBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(containerBuilder =>
            {
              containerBuilder.OpenComponent<BuiRow>(35);
              containerBuilder.AddComponentParameter(36, "Parent", this);
              containerBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(rowBuilder =>
              {
                rowBuilder.OpenComponent<BuiColumn>(38);
                rowBuilder.AddComponentParameter(39, "Parent", this);
                rowBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                  columnBuilder.OpenComponent<BuiCard>(41);
                  columnBuilder.AddComponentParameter(42, "Title", (string)_l["Local Database"]);
                  columnBuilder.AddComponentParameter(43, "Parent", this);
                  columnBuilder.AddAttribute(44, "BodyContent", (RenderFragment)(bodyBuilder =>
                  {
                    bodyBuilder.OpenElement(45, "p");
                    bodyBuilder.AddContent(46, (string)_l["Use this area to expose utilities that help with offline-first development scenarios."]);
                    bodyBuilder.CloseElement();
                    bodyBuilder.AddMarkupContent(47, "\r\n                                    ");
                    bodyBuilder.OpenElement(48, "p");
                    bodyBuilder.AddAttribute(49, "class", "text-muted");
                    bodyBuilder.AddContent(50, (string)_l["For example, you can place an IndexedDB export action here to inspect the Sqlite database while iterating locally."]);
                    bodyBuilder.CloseElement();
                    bodyBuilder.AddMarkupContent(51, "\r\n                                    ");
                    bodyBuilder.OpenComponent<BuiButton>(52);
                    bodyBuilder.AddComponentParameter(53, "Id", "ExportLocalDbButton");
                    bodyBuilder.AddComponentParameter(54, "TestId", "ExportLocalDb_Button");
                    bodyBuilder.AddComponentParameter(55, "Text", (string)_l["Export Local Database"]);
                    bodyBuilder.AddComponentParameter(56, "Icon", new FontAwesomeIcon(Icon.FileDownload));
                    bodyBuilder.AddComponentParameter(57, "Style", Style.Info);
                    bodyBuilder.AddComponentParameter(58, "IsDisabled", IsProcessing);
                    bodyBuilder.AddComponentParameter(59, "OnClickCallback", EventCallback.Factory.Create<string>(this, ExportLocalDatabase));
                    bodyBuilder.AddComponentParameter(60, "Parent", this);
                    bodyBuilder.CloseComponent();
                  }));
                  columnBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
              }));
              containerBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
          }));
          authorizedBuilder.CloseComponent();
        }
        else
        {
          authorizedBuilder.OpenComponent<BuiContent>(61);
          authorizedBuilder.AddComponentParameter(62, "Parent", this);
          authorizedBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(contentBuilder =>
          {
            contentBuilder.OpenComponent<BuiContainer>(64);
            contentBuilder.AddComponentParameter(65, "IsFullWidth", true);
            contentBuilder.AddComponentParameter(66, "Parent", this);
            contentBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(containerBuilder =>
            {
              containerBuilder.OpenComponent<BuiRow>(68);
              containerBuilder.AddComponentParameter(69, "Parent", this);
              containerBuilder.AddAttribute(70, "ChildContent", (RenderFragment)(rowBuilder =>
              {
                rowBuilder.OpenComponent<BuiColumn>(71);
                rowBuilder.AddComponentParameter(72, "Parent", this);
                rowBuilder.AddAttribute(73, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                  columnBuilder.OpenComponent<MgNotFound>(74);
                  columnBuilder.AddComponentParameter(75, "Parent", this);
                  columnBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
              }));
              containerBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
          }));
          authorizedBuilder.CloseComponent();
        }
      }));
      builder.AddAttribute(76, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
      {
        notAuthorizedBuilder.OpenComponent<BuiNotAuthorized>(77);
        notAuthorizedBuilder.AddComponentParameter(78, "Parent", this);
        notAuthorizedBuilder.CloseComponent();
      }));
      builder.CloseComponent();
    }

    #endregion

    #region Event methods

    private async Task ExportLocalDatabase()
    {
      IsProcessing = true;

      try
      {
        await _databaseOrchestrator.DownloadDatabaseAsync();
      }
      finally
      {
        IsProcessing = false;
      }
    }

    #endregion
  }
}
