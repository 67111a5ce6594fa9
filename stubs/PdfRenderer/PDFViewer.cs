// Stand-in for Paroxe PDF Renderer's PDFViewer: opens a PDF file and keeps its page count and the page shown; draws nothing.
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument
    {
        readonly int pageCount;

        /// <summary>Counts the page objects written in plain text in the file (pages kept in compressed object streams are not seen).</summary>
        internal PDFDocument(byte[] data) => pageCount = Regex.Matches(Encoding.Latin1.GetString(data), @"/Type\s*/Page(?![A-Za-z])").Count;

        public int GetPageCount() => pageCount;
    }

    public class PDFViewer : MonoBehaviour
    {
        int currentPageIndex;

        public string FilePath { get; private set; }
        public PDFDocument Document { get; private set; }

        public int CurrentPageIndex
        {
            get => currentPageIndex;
            set => currentPageIndex = Mathf.Clamp(value, 0, Mathf.Max(0, (Document?.GetPageCount() ?? 0) - 1));
        }

        public void LoadDocumentFromFile(string filePath)
        {
            CloseDocument();
            FilePath = filePath;
            byte[] data = File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
            if (data == null || !Encoding.ASCII.GetString(data, 0, System.Math.Min(data.Length, 1024)).Contains("%PDF-"))
            {
                Debug.LogError("PDFViewer: not a PDF document: " + filePath);
                return;
            }
            Document = new PDFDocument(data);
        }

        public void CloseDocument()
        {
            Document = null;
            currentPageIndex = 0;
        }
    }
}
