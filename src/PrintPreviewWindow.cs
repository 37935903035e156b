using System;
using System.Windows;
using System.Windows.Documents;

namespace lanrinia
{
    /// <summary>
    /// 加载和填充小票模板的方法
    /// </summary>
    public static class PrintPreviewWindow
    {
        /// <summary>
        /// Loads the FlowDocument compiled from the given pack path (e.g. "/Print/OrderDocument.xaml"),
        /// binds it to data and lets the renderer fill its named parts.
        /// </summary>
        public static FlowDocument LoadDocumentAndRender(string xamlPath, object data, IDocumentRenderer renderer)
        {
            FlowDocument doc = (FlowDocument)Application.LoadComponent(new Uri(xamlPath, UriKind.Relative));
            doc.DataContext = data;
            renderer.Render(doc, data);
            return doc;
        }

        public static Paragraph createText(string text)
        {
            return new Paragraph(new Run(text)) { Margin = new Thickness(0) };
        }

        /// <summary>
        /// A line of the given font size, spaced from the line above by margin.
        /// </summary>
        public static Paragraph createText(string text, int fontSize, int margin)
        {
            Paragraph p = createText(text);
            p.FontSize = fontSize;
            p.Margin = new Thickness(0, margin, 0, 0);
            return p;
        }
    }
}
