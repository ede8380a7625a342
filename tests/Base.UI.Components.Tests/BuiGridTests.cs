/*
 * Renders the grid under bUnit with a twelve-row provider that applies a predicate on every
 * request, then checks paging, each filter component and the CSV and PDF exports. The filter
 * components never see the rows: each one sets its model's Value, the grid asks the provider
 * again, and the predicate built over those models decides which rows come back. Exports are
 * caught at their JavaScript download call, and the stream passed to that call is read the way the
 * browser would read it.
 */
using System.Linq.Expressions;
using System.Text;
using Base.UI.Components.MivoTor.QuickGrid;
using Base.UI.Components.MivoTor.QuickGrid.Filters;
using Bunit;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.JSInterop;

namespace Base.UI.Components.Tests;

public class BuiGridTests : BunitContext
{
    /// <summary>
    /// The four property types are the ones the text, number, date and date-time filters each work
    /// on.
    /// </summary>
    private record Row(string Name, int Quantity, DateOnly Due, DateTime Updated);

    /// <summary>
    /// A bare subclass that serves as each filter's model; the row predicate reads its Value.
    /// </summary>
    private class Filter<T> : FilterBaseModel<T>;

    /// <summary>
    /// Row i is named with two digits ("Item 07"), has quantity i and falls on day i of its month,
    /// so each filter below can pick rows by their number.
    /// </summary>
    private static readonly Row[] Rows = Enumerable.Range(1, 12)
        .Select(i => new Row($"Item {i:00}", i, new DateOnly(2025, 1, i), new DateTime(2025, 2, i, 9, 0, 0))).ToArray();

    /// <summary>
    /// Loose mode makes unplanned JS interop calls return defaults instead of failing the render.
    /// </summary>
    public BuiGridTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    /// <summary>
    /// Five rows per page. The provider filters before it pages, so the total it reports, and with
    /// it the page count, follows the active filters. When the request has no Count, up to 99 rows
    /// are taken.
    /// </summary>
    private IRenderedComponent<BuiGrid<Row>> RenderGrid(Func<Row, bool> filter) => Render<BuiGrid<Row>>(p => p
        .Add(g => g.Pagination, new PaginationState { ItemsPerPage = 5 })
        .Add(g => g.ItemsProvider, request =>
        {
            var rows = Rows.Where(filter).ToList();
            return ValueTask.FromResult(GridItemsProviderResult.From(rows.Skip(request.StartIndex).Take(request.Count ?? 99).ToList(), rows.Count));
        })
        .Add(g => g.Columns, b =>
        {
            b.OpenComponent<PropertyColumn<Row, string>>(0);
            b.AddAttribute(1, "Property", (Expression<Func<Row, string>>)(r => r.Name));
            b.CloseComponent();
        }));

    /// <summary>
    /// Empty cells are dropped, so only cells that hold a name are counted.
    /// </summary>
    private static string[] Names(IRenderedComponent<BuiGrid<Row>> grid) => grid.FindAll("tbody td").Select(td => td.TextContent).Where(t => t != "").ToArray();

    [Fact]
    public void Filters_narrow_the_rows_and_the_paginator_changes_page()
    {
        var (name, quantity, due, updated) = (new Filter<string>(), new Filter<int?>(), new Filter<DateOnly?>(), new Filter<DateTime?>());
        // A null Value turns that filter off. For example, with quantity set to 11, only rows 11
        // and 12 pass.
        var grid = RenderGrid(r => (name.Value is null || r.Name.Contains(name.Value)) && (quantity.Value is null || r.Quantity >= quantity.Value)
                                   && (due.Value is null || r.Due == due.Value) && (updated.Value is null || r.Updated >= updated.Value));
        grid.WaitForAssertion(() => Assert.Equal(["Item 01", "Item 02", "Item 03", "Item 04", "Item 05"], Names(grid)));

        grid.Find("button.go-next").Click();
        grid.WaitForAssertion(() => Assert.Equal(["Item 06", "Item 07", "Item 08", "Item 09", "Item 10"], Names(grid)));
        // Goes back to the first page, so the filtered results below are read from their start.
        grid.Find("button.go-first").Click();

        // Renders one filter component against the live grid and model, types the input and
        // submits it. Clearing afterwards restores the five unfiltered rows, so each call starts
        // from a clean grid.
        void Apply<TFilter, TValue>(FilterBaseModel<TValue> model, string input, string[] expected) where TFilter : BuiFilterBase<Row, TValue>
        {
            var filter = Render<TFilter>(p => p.Add(f => f.Grid, grid.Instance).Add(f => f.FilterModel, model).Add(f => f.Label, "Filter"));
            filter.Find("input").Change(input);
            filter.Find("form").Submit();
            grid.WaitForAssertion(() => Assert.Equal(expected, Names(grid)));
            filter.FindAll("button")[1].Click(); // Clear
            grid.WaitForAssertion(() => Assert.Equal(5, Names(grid).Length));
        }

        // A text filter keeps names that contain "1": rows 01, 10, 11 and 12, which fit on one
        // page.
        Apply<BuiTextFilter<Row>, string>(name, "1", ["Item 01", "Item 10", "Item 11", "Item 12"]);
        Apply<BuiNumberFilter<Row, int?>, int?>(quantity, "11", ["Item 11", "Item 12"]);
        // Due must equal the date exactly, so only row 03 matches.
        Apply<BuiDateFilter<Row>, DateOnly?>(due, "2025-01-03", ["Item 03"]);
        // Updated must be at or after the given time. Row 12 is updated one hour after it, and row
        // 11 falls on the day before, so only row 12 passes.
        Apply<BuiDateTimeFilter<Row>, DateTime?>(updated, "2025-02-12T08:00:00", ["Item 12"]);
    }

    [Fact]
    public async Task Csv_and_pdf_exports_download_their_content()
    {
        var grid = RenderGrid(_ => true);
        var module = JSInterop.SetupModule("./_content/Base.UI/Components/MivoTor/QuickGrid/BuiGrid.razor.js");

        async Task<byte[]> Download(Func<BuiGrid<Row>, Task> export)
        {
            // Registered for each download, so its Invocations hold only this export's call.
            var download = module.SetupVoid("downloadFileFromStream", _ => true);
            // The export is started but not awaited here, because it waits on the JS call until
            // SetVoidResult completes it.
            var task = grid.InvokeAsync(() => export(grid.Instance));
            // Waits up to ten seconds for the call to arrive; without it, Single() below could see
            // no invocation.
            Assert.True(SpinWait.SpinUntil(() => download.Invocations.Count > 0, 10_000));
            var remaining = new MemoryStream();
            ((DotNetStreamReference)download.Invocations.Single().Arguments[1]!).Stream.CopyTo(remaining); // what the browser receives
            // The call is completed only after the stream is copied, so the export can finish and
            // the awaited task returns.
            download.SetVoidResult();
            await task;
            return remaining.ToArray();
        }

        var csv = await Download(g => g.GenerateCsv("rows", ["Name", "Quantity"], [["Item 01", "1"], ["Item, 02", "2"]]));
        // Rows end in CRLF, and a field that holds a comma is wrapped in quotes.
        Assert.Equal("Name,Quantity\r\nItem 01,1\r\n\"Item, 02\",2\r\n", Encoding.UTF8.GetString(csv));

        // A 1x1 PNG as the header image.
        var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
        var pdf = await Download(g => g.GeneratePdf("rows", "Rows", new MemoryStream(png), ["Name", "Quantity"], [["Item 01", "1"]]));
        // Math.Min keeps GetString from throwing on output shorter than four bytes, so a short
        // file fails the assertion instead.
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, Math.Min(pdf.Length, 4)));
    }
}
