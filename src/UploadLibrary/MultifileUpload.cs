using Elvavex.WebModules.UploadLibrary.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.WebModules.UploadLibrary;

/// <summary>
/// Tlačítko pro nahrání více souborů: po výběru volá OnUpload postupně pro každý soubor.
/// </summary>
public class MultifileUpload : ComponentBase
{
    /// <summary>
    /// Largest file read from the browser (photos from cameras run to tens of MB).
    /// </summary>
    private const long maxFileSize = 100 * 1024 * 1024;

    [Parameter]
    public EventCallback<IFileUploadInfo> OnUpload { get; set; }

    private bool uploading = false;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The input sits inside the label, so a click anywhere on it opens the file dialog.
        __builder.OpenElement(0, "label");
        __builder.AddAttribute(1, "class", "multifile-upload " + (uploading ? "uploading" : ""));
        __builder.AddAttribute(2, "title", "Nahrát soubory");
        __builder.AddContent(3, "upload");
        __builder.OpenComponent<InputFile>(4);
        __builder.AddComponentParameter(5, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, upload));
        __builder.AddAttribute(6, "multiple", true);
        __builder.AddAttribute(7, "style", "display:none");
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    private async Task upload(InputFileChangeEventArgs e)
    {
        uploading = true;
        StateHasChanged();
        try
        {
            // One call per file, in the order chosen; each is read while its call runs.
            foreach (var file in e.GetMultipleFiles(e.FileCount))
                await OnUpload.InvokeAsync(new BrowserFileUploadInfo(file));
        }
        finally
        {
            uploading = false;
            StateHasChanged();
        }
    }

    private class BrowserFileUploadInfo : IFileUploadInfo
    {
        private readonly IBrowserFile file;

        public BrowserFileUploadInfo(IBrowserFile file)
        {
            this.file = file;
        }

        public string Name => file.Name;

        public async Task WriteToStreamAsync(Stream stream)
        {
            await using var source = file.OpenReadStream(maxFileSize);
            await source.CopyToAsync(stream);
        }
    }
}
