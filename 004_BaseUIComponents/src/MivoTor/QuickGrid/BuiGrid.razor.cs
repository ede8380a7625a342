/*
 * Wraps a QuickGrid with parameters for columns, paging, custom buttons and create, reset and
 * export callbacks, and builds PDF and CSV exports from header and row strings supplied by the
 * caller. GeneratePdf and GenerateCsv each render their output into a memory stream and hand it to
 * DownloadFile. DownloadFile passes the stream to a JavaScript module that is loaded on first use.
 * RefreshData forwards to the inner grid once it exists.
 */
using System.Globalization;
using System.Text;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Utilities;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.JSInterop;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace Base.UI.Components.MivoTor.QuickGrid;

public partial class BuiGrid<TItem> : MgBaseComponent
{
    /// <summary>
    /// Shared across calls: the import runs once, on the first download, and later downloads reuse
    /// the same module task.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

    public BuiGrid()
    {
        // The factory runs only when Value is first read, so the injected runtime, which is not
        // yet set inside the constructor, is available by then.
        _moduleTask = new Lazy<Task<IJSObjectReference>>(() =>
            _jsRuntime.InvokeAsync<IJSObjectReference>("import", $"./_content/Base.UI/{nameof(Components)}/{nameof(MivoTor)}/{nameof(QuickGrid)}/BuiGrid.razor.js").AsTask());
    }

    [Inject]
    private IJSRuntime _jsRuntime { get; set; }

    [Parameter]
    public IEnumerable<int> PageSizes { get; set; } = [5, 10, 25];

    [Parameter]
    [EditorRequired]
    public RenderFragment Columns { get; set; }

    [Parameter]
    public RenderFragment CustomButtons { get; set; }

    [Parameter]
    [EditorRequired]
    public GridItemsProvider<TItem> ItemsProvider { get; set; }

    [Parameter]
    public EventCallback CreateItemCallback { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback ResetGridCallback { get; set; }

    [Parameter]
    public EventCallback ExportPdfCallback { get; set; }

    [Parameter]
    public EventCallback ExportCsvCallback { get; set; }

    [Parameter]
    public PaginationState Pagination { get; set; }

    [Parameter]
    public string TestId { get; set; }

    private QuickGrid<TItem> _quickGrid { get; set; }

    public async Task RefreshData()
    {
        // The grid field stays null until it is assigned, so a call before then does nothing.
        if(_quickGrid is not null)
            await _quickGrid.RefreshDataAsync();
    }

    public async Task DownloadFile(string fileName, Stream stream)
    {
        // The stream reference is disposed when the method returns, after the script call has
        // completed.
        using var streamRef = new DotNetStreamReference(stream);
        await (await _moduleTask.Value).InvokeVoidAsync("downloadFileFromStream", fileName, streamRef);
    }

    public async Task GeneratePdf(string fileName, string title, Stream headerImageStream, List<string> headers, List<List<string>> rows)
    {
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(rows);

        // PDFsharp takes the process-wide resolver once. Core builds need one for the "OpenSans"
        // fonts below to resolve.
        if(Capabilities.Build.IsCoreBuild)
            GlobalFontSettings.FontResolver ??= new FailsafeFontResolver();

        using var document = new PdfDocument();

        document.Info.Title = title;

        var page = document.AddPage();
        var gfx = XGraphics.FromPdfPage(page);

        var titleFont = new XFont("OpenSans", 20, XFontStyleEx.Bold);

        var boldFont = new XFont("OpenSans", 12, XFontStyleEx.Bold);
        var normalFont = new XFont("OpenSans", 11, XFontStyleEx.Regular);

        var image = XImage.FromStream(headerImageStream);
        const double MaxImageWidthInPoints = 300;

        // Height follows the pixel aspect ratio while the width is capped at 300 points; for a 600
        // by 200 pixel image the width becomes 300 and the height 100, so the title starts at 130.
        var aspect = (double)image.PixelHeight / image.PixelWidth;

        var renderWidth = Math.Min(MaxImageWidthInPoints, image.PixelWidth);
        var renderHeight = (int)(renderWidth * aspect);

        var centerX = (page.Width.Point - renderWidth) / 2;

        gfx.DrawImage(image, centerX, 20, renderWidth, renderHeight);

        // A computed height of zero, which the integer cast gives for very flat images, moves the
        // title up to 10.
        var startY = renderHeight > 0 ? renderHeight + 30 : 10;

        gfx.DrawString(title, titleFont, XBrushes.Black,
            new XRect(0, startY, page.Width.Point, 50),
            XStringFormats.TopCenter);

        gfx.DrawString($"Created: {DateTime.Now:MMMM dd, yyyy HH:mm}", normalFont, XBrushes.Black,
            new XRect(50, startY + 50, page.Width.Point, 0));

        gfx.DrawString($"Records: {rows.Count}", normalFont, XBrushes.Black,
            new XRect(50, startY + 70, page.Width.Point, 0));

        const int marginLeft = 50;
        const int marginRight = 50;
        const int startX = marginLeft;

        var y = startY + 90;
        const int rowHeight = 30;

        // The usable width is split evenly and the points lost to integer division go one each to
        // the leading columns; 495 points over four headers gives 123 each with 3 left, so the
        // widths become 124, 124, 124 and 123.
        var totalWidth = (int)page.Width.Point - marginLeft - marginRight;
        var columnWidths = new int[headers.Count];
        var columnWidth = totalWidth / headers.Count;

        for(var i = 0; i < headers.Count; i++)
            columnWidths[i] = columnWidth;

        var remainingWidth = totalWidth - (columnWidth * headers.Count);

        for(var i = 0; i < remainingWidth && i < headers.Count; i++)
            columnWidths[i]++;

        var currentY = y;
        var currentX = startX;

        for(var i = 0; i < headers.Count; i++)
        {
            gfx.DrawString(headers[i], boldFont, XBrushes.Black,
                new XRect(currentX, currentY, columnWidths[i], rowHeight),
                XStringFormats.CenterLeft);
            currentX += columnWidths[i];
        }

        currentY += rowHeight;

        gfx.DrawLine(new XPen(XColors.Black, 1), new XPoint(startX, currentY), new XPoint(startX + columnWidths.Sum(), currentY));

        foreach(var row in rows)
        {
            currentY += 5;

            currentX = startX;

            // The check runs before each row is drawn: once the row top passes 50 points above the
            // bottom edge, a new page is started and the header row and rule are redrawn at the
            // same offset used on the first page, leaving the image and title area empty.
            if(XUnit.FromPoint(currentY) > (page.Height - XUnit.FromPoint(50)))
            {
                page = document.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                currentY = y;
                currentX = startX;

                for(var i = 0; i < headers.Count; i++)
                {
                    gfx.DrawString(headers[i], boldFont, XBrushes.Black,
                        new XRect(currentX, currentY, columnWidths[i], rowHeight),
                        XStringFormats.CenterLeft);
                    currentX += columnWidths[i];
                }

                currentY += rowHeight;

                gfx.DrawLine(new XPen(XColors.Black, 1), new XPoint(startX, currentY), new XPoint(startX + columnWidths.Sum(), currentY));

                currentY += 5;
            }

            // Cells beyond the header count are dropped and short rows leave trailing columns
            // blank; each cell's x is the sum of the widths of the columns to its left.
            for(var i = 0; i < row.Count && i < headers.Count; i++)
                gfx.DrawString(row[i], normalFont, XBrushes.Black, new XRect(startX + columnWidths.Take(i).Sum(), currentY, columnWidths[i], rowHeight), XStringFormats.CenterLeft);

            gfx.DrawLine(new XPen(XColors.Gray, 0.5), new XPoint(startX, currentY + rowHeight), new XPoint(startX + columnWidths.Sum(), currentY + rowHeight));

            currentY += rowHeight;
        }

        using var memoryStream = new MemoryStream();
        await document.SaveAsync(memoryStream);
        // Rewound so the download reads the saved PDF from its start.
        memoryStream.Position = 0;

        await DownloadFile(fileName + ".pdf", memoryStream);
    }

    public async Task GenerateCsv(string fileName, List<string> headers, List<List<string>> rows)
    {
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(rows);

        // Invariant culture keeps number and date formatting independent of the server's locale;
        // the header line itself is written by hand below from the headers list.
        var csvOptions = new CsvConfiguration(CultureInfo.InvariantCulture)
                         {
                             HasHeaderRecord = true, 
                             Delimiter       = ",",
                             Quote           = '\"'
                         };

        using var stringWriter = new StringWriter();
        using var csvWriter = new CsvWriter(stringWriter, csvOptions);

        foreach(var header in headers)
            csvWriter.WriteField(header);

        await csvWriter.NextRecordAsync();

        // Rows are written as given, with no trimming to the header count as the PDF output does.
        foreach(var row in rows)
        {
            foreach(var field in row)
                csvWriter.WriteField(field);

            await csvWriter.NextRecordAsync();
        }

        var csvText = stringWriter.ToString();
        // The text is encoded as UTF-8 without a byte order mark, since GetBytes emits no
        // preamble.
        var csvBytes = Encoding.UTF8.GetBytes(csvText);
        using var memoryStream = new MemoryStream(csvBytes);

        await DownloadFile(fileName + ".csv", memoryStream);
    }
}
