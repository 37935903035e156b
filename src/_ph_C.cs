// PLACEHOLDER (integration only): helper C replaces this file with the real print classes.
using System.Windows;
using System.Windows.Documents;
namespace lanrinia
{
    public class PrintPreviewWindow : Window
    {
        public static FlowDocument LoadDocumentAndRender(string p, object d, IDocumentRenderer r) { return null; }
        public static Paragraph createText(string t) { return null; }
        public static Paragraph createText(string t, int a, int b) { return null; }
    }
    public class OrderDocumentRenderer : IDocumentRenderer { public void Render(FlowDocument doc, object data) { } }
    public class PutAccountDocumentRenderer : IDocumentRenderer { public void Render(FlowDocument doc, object data) { } }
    public static class PrinterUtils { public static void ChangeDefaultPrinter(string name) { } }
}
