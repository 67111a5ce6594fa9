using Dalvatro;
using Dorlenia;
using Paroxe.PdfRenderer;
using UnityEngine;

public class PdfViewerSelectionPage : Page
{
    private string filePath=string.Empty;
    public PDFViewer pdfViewer;

    public void LoadFile(string[] fPath)
    {
        // Only the first path is used; an empty array throws here.
        filePath = fPath[0];
        // The page is switched before loading, so the viewer is already showing when the document
        // arrives.
        SingleAccessPoint<PageManager>.instance.SetPageByName("PdfViewerSelection");
        pdfViewer.LoadDocumentFromFile(filePath);

    }

    public override void JustOpened()
    {
    }
}
