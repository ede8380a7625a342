/*
 * Renders single components under bUnit and checks what their markup shows and what their
 * callbacks report. Components that start JavaScript have their module set up first, so a test can
 * check the call they make on load. The test then calls the component's JS-facing method directly,
 * in place of the script's callback. Loose mode answers every other interop call with a default.
 */
using Base.UI.Components.Bootstrap.Components.Alert;
using Base.UI.Components.Bootstrap.Components.Card.Link;
using Base.UI.Components.Bootstrap.Components.Card.Paragraph;
using Base.UI.Components.Bootstrap.Components.Forms.InputDate;
using Base.UI.Components.Bootstrap.Components.Forms.InputNumber;
using Base.UI.Components.Bootstrap.Components.Forms.InputSelect;
using Base.UI.Components.Bootstrap.Components.Input;
using Base.UI.Components.MivoTor.DropdownMenu;
using Base.UI.Components.MivoTor.DualListBox;
using Base.UI.Components.MivoTor.Headings;
using Base.UI.Components.MivoTor.Rating;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.MivoTor.Sortable;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using System.Globalization;

namespace Base.UI.Components.Tests;

public class ComponentTests : BunitContext
{
    public ComponentTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    [Fact]
    public async Task DualListBox_marks_its_values_and_reports_those_moved_across()
    {
        var module = JSInterop.SetupModule("./_content/Base.UI/Components/MivoTor/DualListBox/MgDualListBox.razor.js");
        List<int>? chosen = null;
        var box = Render<MgDualListBox<int>>(p => p.Add(b => b.Id, "Fruits").Add(b => b.Value, [2])
            .Add(b => b.Options, new Dictionary<int, string> { [1] = "Apple", [2] = "Banana" }).Add(b => b.ValueChanged, v => chosen = v));

        // The component passes its Id to the module's initialize call.
        Assert.Equal("Fruits", module.VerifyInvoke("initialize").Arguments[0]);
        Assert.Equal("2", box.Find("option[selected]").GetAttribute("value"));
        // Values arrive from the script as strings and are converted to the item type, so "1" and
        // "2" come back as ints.
        await box.InvokeAsync(() => box.Instance.OnChange(["1", "2"]));
        Assert.Equal([1, 2], chosen);
    }

    [Fact]
    public void Sortable_reorders_its_items_and_reports_them()
    {
        List<string>? reported = null;
        var list = Render<MgSortable<string>>(p => p.Add(s => s.Id, "Tasks").Add(s => s.Items, ["Write", "Test", "Ship"])
            .Add(s => s.ItemTemplate, item => $"<i>{item}</i>").Add(s => s.OnItemsChanged, v => reported = v));

        // Moving index 0 to index 2 removes the first item and inserts it at the end: the order
        // goes from Write, Test, Ship to Test, Ship, Write.
        list.InvokeAsync(() => list.Instance.JSOnSort(new SortableEvent { From = "Tasks", To = "Tasks", OldIndex = 0, NewIndex = 2 }));

        Assert.Equal(["Test", "Ship", "Write"], reported);
        // The list's text is the item templates concatenated in their new order.
        Assert.Equal("TestShipWrite", list.Find("#Tasks").TextContent);
    }

    [Fact]
    public async Task Sortable_of_values_moves_an_item_to_another_list()
    {
        var to = Render<MgSortable<int>>(p => p.Add(s => s.Id, "To").Add(s => s.Items, [3]));
        var from = Render<MgSortable<int>>(p => p.Add(s => s.Id, "From").Add(s => s.Items, [1, 2]));
        // Links the source list to the target list by the target's Id, which is what a move
        // between lists needs.
        from.Instance.GroupedSortables["To"] = to.Instance;
        var move = new SortableEvent { From = "From", To = "To", OldIndex = 1, NewIndex = 0 };

        // The same event is delivered to both lists, the target first and the source second.
        await to.InvokeAsync(() => to.Instance.JSOnSort(move));
        await from.InvokeAsync(() => from.Instance.JSOnSort(move));

        Assert.Equal([1], from.Instance.Items);
        // The item at index 1 of the source (2) lands at index 0 of the target, ahead of 3.
        Assert.Equal([2, 3], to.Instance.Items);
    }

    [Fact]
    public void Rating_fills_as_many_stars_as_it_is_set_to()
    {
        var rating = Render<MgRating>(p => p.Add(r => r.Total, 5).Add(r => r.Rating, 3));
        // Re-rendering with a new Rating checks that the stars follow a changed parameter: four
        // filled and the fifth of the five unfilled.
        rating.Render(p => p.Add(r => r.Rating, 4));

        Assert.Equal(4, rating.FindAll("img[src='_content/Base.UI/images/star-filled.png']").Count);
        Assert.Single(rating.FindAll("img[src='_content/Base.UI/images/star-unfilled.png']"));
    }

    [Fact]
    public void DropdownMenu_opens_a_parent_and_reports_the_chosen_child()
    {
        var chosen = 0;
        // Test ids are built from the menu's TestId and each item's Id, for example
        // Menu_Item1_Item11 for child 11 under parent 1.
        var menu = Render<MgDropdownMenu<int>>(p => p.Add(m => m.Id, "Menu").Add(m => m.TestId, "Menu").Add(m => m.OnClickCallback, id => chosen = id)
            .Add(m => m.Items, [new Item<int> { Id = 1, Label = "Fruit", Items = [new() { Id = 11, Label = "Apple" }] }]));

        menu.Find("[data-testid=Menu_Item1]").Click();
        // Opening the parent shows up as its list group losing the collapse class.
        Assert.DoesNotContain("collapse", menu.Find("[data-testid=Menu_Item1_ListGroup]").ClassName);
        menu.Find("[data-testid=Menu_Item1_Item11]").Click();

        Assert.Equal(11, chosen);
        Assert.Contains("active", menu.Find("[data-testid=Menu_Item1_Item11]").ClassName);
    }

    [Fact]
    public void Alert_has_the_close_button_bootstrap_4_dismisses_it_with()
    {
        var alert = Render<BuiAlert>(p => p.Add(a => a.Type, BuiAlertType.Warning).Add(a => a.Title, "Hello").Add(a => a.Message, "Dismiss me").Add(a => a.Dismissible, true));

        // button.close with data-dismiss="alert", as a direct child of the alert, is Bootstrap 4's
        // dismiss markup.
        Assert.Single(alert.FindAll("div.alert.alert-warning.alert-dismissible > button.close[data-dismiss=alert]"));
        // The title and the message are joined with " - ".
        Assert.Contains("Hello - Dismiss me", alert.Find("div.alert").TextContent);
    }

    [Fact]
    public async Task InputSelect_starts_select2_and_takes_the_value_it_reports()
    {
        var module = JSInterop.SetupModule("./_content/Base.UI/Components/Bootstrap/Components/Forms/InputSelect/BuiInputSelect.razor.js");
        var colour = "red";
        var select = Render<BuiInputSelect<string>>(p => p.Add(s => s.Id, "Colour").Add(s => s.HideValidationMessage, true)
            .Add(s => s.Options, new Dictionary<string, string> { ["red"] = "Red", ["green"] = "Green" })
            .Add(s => s.Value, colour).Add(s => s.ValueChanged, v => colour = v).Add(s => s.ValueExpression, () => colour));

        // The element is handed to select2 as an id selector, with a leading #.
        Assert.Equal("#Colour", module.VerifyInvoke("initialize").Arguments[0]);
        // Stands in for the script reporting a selection; the value has to reach ValueChanged.
        await select.InvokeAsync(() => select.Instance.SelectionChanged("green"));
        Assert.Equal("green", colour);
    }

    [Fact]
    public void Input_parses_what_is_typed_as_its_type()
    {
        var value = 0;
        var input = Render<BuiInput<int>>(p => p.Add(i => i.InputType, InputType.Number).Add(i => i.ValueChanged, v => value = v));

        input.Find("input[type=number]").Change("42");

        Assert.Equal(42, value);
    }

    /// <summary>
    /// Bounds are written as a date or number input reads them whatever the culture, a checkbox
    /// shows and takes its value, and an extra small column has Bootstrap 4's class.
    /// </summary>
    [Fact]
    public void Inputs_and_columns_write_what_the_browser_and_bootstrap_read()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // Thai culture's default calendar numbers years differently, so a culture-formatted
            // date would not match the ISO date the input's min attribute needs.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            DateOnly? due = null;
            var quantity = 0.0;
            var date = Render<BuiInputDate>(p => p.Add(d => d.Minimum, new DateOnly(2025, 1, 2)).Add(d => d.ValueExpression, () => due).AddCascadingValue(new EditContext(this)));
            Assert.Equal("2025-01-02", date.Find("input").GetAttribute("min"));
            // German culture writes the decimal separator as a comma, which a number input's step
            // attribute would not read.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var number = Render<BuiInputNumber<double>>(p => p.Add(n => n.Step, 0.5).Add(n => n.ValueExpression, () => quantity).AddCascadingValue(new EditContext(this)));
            Assert.Equal("0.5", number.Find("input").GetAttribute("step"));
        }
        finally
        {
            // Restores the culture so the tests that follow run under the original one.
            CultureInfo.CurrentCulture = culture;
        }

        var agreed = true;
        var checkbox = Render<BuiInput<bool>>(p => p.Add(i => i.InputType, InputType.Checkbox).Add(i => i.Value, true).Add(i => i.ValueChanged, v => agreed = v));
        Assert.True(checkbox.Find("input").HasAttribute("checked"));
        // Unticking must reach ValueChanged as false, even though the box started checked.
        checkbox.Find("input").Change(false);
        Assert.False(agreed);

        // Extra small has no breakpoint infix in Bootstrap 4's class names, hence col-3 and not
        // col-xs-3.
        Assert.Equal("col-3", new SizeColumnGrouping(Size.ExtraSmall, 3).ToString());
    }

    [Fact]
    public void Link_paragraph_and_headings_render_their_text()
    {
        // MarkupMatches compares the rendered HTML semantically, so attribute order and whitespace
        // do not matter.
        Render<BuiLink>(p => p.Add(l => l.Url, "#grid").Add(l => l.Text, "Go")).MarkupMatches("<a href=\"#grid\" class=\"card-link\">Go</a>");
        Render<BuiParagraph>(p => p.Add(l => l.Text, "Made up")).MarkupMatches("<p class=\"card-text\">Made up</p>");
        Render<MgLevel3Heading>(p => p.Add(h => h.Text, "Three")).MarkupMatches("<h3>Three</h3>");
        Render<MgLevel4Heading>(p => p.Add(h => h.Id, "grid").Add(h => h.Text, "Four")).MarkupMatches("<h4 id=\"grid\">Four</h4>");
    }
}
