using System.Windows.Documents;
using Common;

namespace lanrinia
{
    /// <summary>
    /// Fills a member top-up receipt from a PutAccountData. The member, amount and balance lines
    /// are bound in the document; it must also define txtStoreName and summaryInfo.
    /// </summary>
    public class PutAccountDocumentRenderer : IDocumentRenderer
    {
        public void Render(FlowDocument doc, object data)
        {
            PutAccountData info = (PutAccountData)data;
            var txtStoreName = doc.FindName("txtStoreName") as Run;
            if (R.RegisterInfo.ContainsKey("storeName") && R.RegisterInfo["storeName"] != null)
            {
                txtStoreName.Text = R.RegisterInfo["storeName"].ToString();
            }
            var summary = doc.FindName("summaryInfo") as Section;
            summary.Blocks.Add(PrintPreviewWindow.createText("支付方式：" + PayType.ToString((int)info.cashOrderLog["payType"]), 10, 6));
            summary.Blocks.Add(PrintPreviewWindow.createText("操作员：" + info.creatorUser["name"], 10, 6));
            var time = DateUtils.ConvertLongDateTime((long)info.cashOrderLog["createTime"]);
            summary.Blocks.Add(PrintPreviewWindow.createText("时间：" + time.ToString("yyyy-MM-dd HH:mm:ss"), 10, 6));
            summary.Blocks.Add(PrintPreviewWindow.createText("充值小票是充值凭证，请妥善保管", 10, 6));
        }
    }
}
