/*
 * Contract with one method that takes a WPF FlowDocument and a data object.
 */
namespace lanrinia
{
    using System.Windows.Documents;

    public interface IDocumentRenderer
    {
        void Render(FlowDocument doc, object data);
    }
}
