/*
 * Renders a profile "About Me" card as a hand-written Blazor render tree. While IsLoading is set
 * it shows only a loading indicator; otherwise it opens a card whose body fragment emits one
 * section per populated field of the AboutMe parameter: birthday with age, address, phone number
 * as a tel: link, key/value additional information and a list of stocking fillers. A section is
 * skipped when its value is null, blank or empty, and each section that renders ends with a
 * horizontal rule. Labels come from the injected localizer. OnParametersSet clears IsLoading
 * whenever parameters arrive, so the card shows once data is passed in.
 */
using System;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

using BrameLin.UI.Shared.Localization;
using BrameLin.Shared.Features.Public.Profile.Contracts.Responses;

using Base.UI.Icons;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Components.MivoTor;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.MivoTor.LoadingIndicator;

namespace BrameLin.UI.Shared.Features.Public.Profile.AboutMe;

public class NbsAboutMe : MgBaseComponent
{
    /// <summary>
    /// Supplies the card title and every section label, looked up by their English text as keys.
    /// </summary>
    [Inject] 
    private IStringLocalizer<SharedResource> _l { get; set; }
    
    /// <summary>
    /// May be null; every section test uses null-conditional access, so a null value renders the
    /// card with an empty body.
    /// </summary>
    [Parameter, EditorRequired] 
    public ProfilePageResponse.AboutMeNested? AboutMe { get; set; }
    
    protected override void OnParametersSet()
    {
        // IsLoading is inherited from the base component; clearing it on every parameter set means
        // the loading branch is only seen before the first parameters are applied or if something
        // sets it again later.
        this.IsLoading = false;
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Each builder call carries a fixed literal sequence number that Blazor's diffing relies
        // on, so keep them constant and unique per call site when editing this tree.
        if (this.IsLoading)
        {
            __builder.OpenComponent<MgLoadingIndicator>(0);
            __builder.AddComponentParameter(1, nameof(MgLoadingIndicator.Parent), this);
            __builder.CloseComponent();

            return;
        }

        __builder.OpenComponent<BuiCard>(2);
        __builder.AddComponentParameter(3, nameof(BuiCard.Title), (string)_l["About Me"]);
        __builder.AddComponentParameter(4, nameof(BuiCard.Parent), this);
        
        // The body is a RenderFragment closure, so it reads AboutMe afresh each time the card
        // renders its body.
        __builder.AddAttribute(5, nameof(BuiCard.BodyContent), (RenderFragment)(__builder2 =>
        {
            if (this.AboutMe?.Birthday is not null)
            {
                __builder2.OpenElement(6, "strong");
                __builder2.OpenComponent<BuiIcon>(7);
                __builder2.AddComponentParameter(8, "FontAwesomeIcon", new FontAwesomeIcon(Icon.BirthdayCake));
                __builder2.CloseComponent();
                
                __builder2.AddContent(9, " ");
                __builder2.AddContent(10, _l["Birthday"]);
                __builder2.CloseElement();
                
                __builder2.OpenElement(11, "p");
                // A birthday year of 1 is treated as "year unknown": only day and month are shown
                // and no age is computed, while any real year shows the full date plus age.
                if (this.AboutMe is not null && this.AboutMe.Birthday.Value.Year > 1) 
                {
                    __builder2.OpenElement(12, "span");
                    __builder2.AddAttribute(13, "data-testid", "AboutMe_Birthday_Text");
                    __builder2.AddContent(14, $"{this.AboutMe.Birthday:dd MMMM yyyy}");
                    __builder2.CloseElement();
                    
                    __builder2.AddMarkupContent(15, "\r\n                        <br>");
                    
                    // Age is the year difference, lowered by one if this year's birthday is still
                    // ahead in local time; born in 2000 with the birthday later in the year than
                    // today in 2024 gives 2024 - 2000 = 24, then 23.
                    var age = DateTime.Now.Year - this.AboutMe.Birthday.Value.Year;
                    if (DateOnly.FromDateTime(DateTime.Now) < this.AboutMe.Birthday.Value.AddYears(age))
                        age -= 1;
                    
                    __builder2.OpenElement(16, "span");
                    __builder2.AddAttribute(17, "class", "text-sm");
                    __builder2.AddAttribute(18, "data-testid", "AboutMe_BirthdayYears_Text");
                    __builder2.AddContent(19, $"{age} {this._l["years"]}");
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.OpenElement(20, "span");
                    __builder2.AddAttribute(21, "data-testid", "AboutMe_Birthday_Text");
                    // Uses the same data-testid as the full-date branch, so either form is found
                    // by the same selector.
                    __builder2.AddContent(22, $"{this.AboutMe.Birthday:dd MMMM}");
                    __builder2.CloseElement();
                    
                    __builder2.AddMarkupContent(23, "\r\n                        <br>");
                }
                __builder2.CloseElement();
                
                __builder2.AddMarkupContent(24, "<hr>");
            }

            // Whitespace-only addresses count as absent; the text is added as content, so Blazor
            // encodes it rather than treating it as markup.
            if (!string.IsNullOrWhiteSpace(this.AboutMe?.Address))
            {
                __builder2.OpenElement(25, "strong");
                __builder2.OpenComponent<BuiIcon>(26);
                __builder2.AddComponentParameter(27, "FontAwesomeIcon", new FontAwesomeIcon(Icon.MapMarkerAlternate));
                __builder2.CloseComponent();
                
                __builder2.AddContent(28, " ");
                __builder2.AddContent(29, this._l["Address"]);
                __builder2.CloseElement();

                __builder2.OpenElement(30, "p");

                __builder2.AddAttribute(31, "class", "text-muted");
                __builder2.AddAttribute(32, "data-testid", "AboutMe_Address_Text");
                __builder2.AddContent(33, this.AboutMe?.Address);
                
                __builder2.CloseElement();
                __builder2.AddMarkupContent(34, "<hr>");
            }
            
            if (!string.IsNullOrWhiteSpace(this.AboutMe?.PhoneNumber))
            {
                __builder2.OpenElement(35, "strong");
                __builder2.OpenComponent<BuiIcon>(36);
                __builder2.AddComponentParameter(37, "FontAwesomeIcon", new FontAwesomeIcon(Icon.Phone));
                __builder2.CloseComponent();
                
                __builder2.AddContent(38, " ");
                __builder2.AddContent(39, this._l["Phone Number"]);
                __builder2.CloseElement();

                __builder2.OpenElement(40, "p");

                __builder2.AddAttribute(41, "class", "text-muted");
                __builder2.AddAttribute(42, "data-testid", "AboutMe_PhoneNumber_Text");
                
                __builder2.OpenElement(43, "a");
                // The link target is the raw stored number prefixed with "tel:", with no
                // reformatting.
                __builder2.AddAttribute(44, "href", "tel:" + this.AboutMe?.PhoneNumber);
                __builder2.AddContent(45, this.AboutMe?.PhoneNumber);
                __builder2.CloseElement();
                
                __builder2.CloseElement();
                __builder2.AddMarkupContent(46, "<hr>");
            }

            // A null dictionary makes the comparison false, which is why the loop below can
            // dereference AdditionalInformation without a null check.
            if (this.AboutMe?.AdditionalInformation?.Count > 0)
            {
                __builder2.OpenElement(47, "strong");
                __builder2.OpenComponent<BuiIcon>(48);
                __builder2.AddComponentParameter(49, "FontAwesomeIcon", new FontAwesomeIcon(Icon.ClipboardList));
                __builder2.CloseComponent();
                
                __builder2.AddContent(50, " ");
                __builder2.AddContent(51, this._l["Additional Information"]);
                __builder2.CloseElement();

                // Each entry renders its key in bold above its value, in the collection's
                // enumeration order.
                foreach (var kvp in this.AboutMe.AdditionalInformation)
                {
                    __builder2.OpenElement(52, "p");
                    __builder2.AddAttribute(53, "class", "text-muted mb-1");
                
                    __builder2.OpenElement(54, "strong");
                    __builder2.OpenElement(55, "span");
                    __builder2.AddContent(56, kvp.Key);
                    __builder2.CloseElement();
                    __builder2.CloseElement();

                    __builder2.AddMarkupContent(57, "<br>\r\n                        ");
                    
                    __builder2.OpenElement(58, "span");
                    __builder2.AddAttribute(59, "class", "text-sm");
                    __builder2.AddContent(60, kvp.Value);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                
                __builder2.AddMarkupContent(61, "<hr>");
            }
            
            // Same null-to-false test as above; each filler becomes one list item inside a single
            // ul.
            if (this.AboutMe?.StockingFillers?.Count > 0)
            {
                __builder2.OpenElement(62, "strong");
                __builder2.OpenComponent<BuiIcon>(63);
                __builder2.AddComponentParameter(64, "FontAwesomeIcon", new FontAwesomeIcon(Icon.Gift));
                __builder2.CloseComponent();
                
                __builder2.AddContent(65, " ");
                __builder2.AddContent(66, this._l["Stocking Fillers"]);
                __builder2.CloseElement();

                __builder2.AddMarkupContent(67, "\r\n                ");
                __builder2.OpenElement(68, "ul");
                
                foreach (var stockingFiller in this.AboutMe.StockingFillers)
                {
                    __builder2.OpenElement(69, "li");
                    __builder2.AddContent(70, stockingFiller);
                    __builder2.CloseElement();
                }
                
                __builder2.CloseElement();
                
                __builder2.AddMarkupContent(71, "<hr>");
            }
        }));
        
        // Closes the BuiCard opened before the body fragment; the fragment itself is only invoked
        // when the card renders it.
        __builder.CloseComponent();
    }
}
