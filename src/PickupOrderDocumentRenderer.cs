/*
 * Fills a receipt FlowDocument template from a JObject order: two rows per item in the named row
 * group, then a summary section, the store name and a member line. Totals are summed from the
 * items while their rows are added, then compared with the order's own totalPrice and payMoney to
 * choose which summary lines appear. Elements are looked up by name, so the template has to
 * contain productInfoDetails, summaryInfo, txtStoreName and sectionMember.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using Newtonsoft.Json.Linq;
using Common;

namespace lanrinia
{
    public class PickupOrderDocumentRenderer : IDocumentRenderer
    {
        public void Render(FlowDocument doc, object data)
        {
            JObject info = (JObject)data;
            var tableStyle = doc.Resources["BorderedCell"] as Style;
            // The group name is used only to find the row group; every group reads the same
            // orderItems array.
            var tableGroups = new string[] { "productInfoDetails" };
            //填充商品数据
            decimal totalPrice = 0, totalItemPrice = 0;
            foreach (var item in tableGroups)
            {
                JArray items = (JArray)info["orderItems"];
                if (items != null && items.Count > 0)
                {
                    var rowGroup = doc.FindName(item) as TableRowGroup;
                    foreach (JObject odrItem in items)
                    {
                        var count = odrItem["count"].ToString();
                        string productName = odrItem["name"].ToString();
                        string price = odrItem["price"].ToString();
                        string sellPrice = odrItem["sellPrice"].ToString();
                        // Sums at sellPrice and at price, e.g. price 10, sellPrice 8 and count 2
                        // add 16 to totalPrice and 20 to totalItemPrice.
                        totalPrice += decimal.Parse(sellPrice) * decimal.Parse(count);
                        totalItemPrice += decimal.Parse(price) * decimal.Parse(count);
                        TableRow r1 = new TableRow();
                        Paragraph pr1 = PrintPreviewWindow.createText(productName);
                        pr1.Padding = new Thickness(0);
                        TableCell tc = new TableCell(pr1);
                        tc.Style = tableStyle;
                        r1.Cells.Add(tc);
                        rowGroup.Rows.Add(r1);
                        //第二行
                        r1 = new TableRow();
                        // The second row, right-aligned, shows unit price and count, such as 10元 x
                        // 2.
                        string priceFormat = (price + "元 x " + count);
                        Paragraph pr2 = PrintPreviewWindow.createText(priceFormat);
                        pr2.Padding = new Thickness(0);
                        pr2.TextAlignment = TextAlignment.Right;
                        tc = new TableCell(pr2);
                        tc.Style = tableStyle;
                        r1.Cells.Add(tc);
                        rowGroup.Rows.Add(r1);
                    }
                }
            }

            //填充统计信息

            decimal discount = 1;
            if (info.Property("discount") != null)
            {
                // TryParse sets discount to 0 when the text doesn't parse, which also leads into
                // the discount lines.
                decimal.TryParse(info["discount"].ToString(), out discount);
            }
            var payType = (int)info["payType"];
            var sectionSummaryInfo = doc.FindName("summaryInfo") as Section;
            var totalPay = decimal.Parse(info["payMoney"].ToString());
            var totalReal = decimal.Parse(info["totalPrice"].ToString());
            // Any discount other than 1 shows the item-based total, the rate times ten rounded to
            // one decimal (0.85 shows 8.5, 0.875 shows 8.8) and the difference of the two item
            // sums; otherwise the order's totalPrice is shown.
            if (discount != 1)
            {
                sectionSummaryInfo.Blocks.Add(PrintPreviewWindow.createText("合计：" + totalPrice + "元", 10, 6));
                sectionSummaryInfo.Blocks.Add(PrintPreviewWindow.createText("会员折扣：" + Math.Round(discount * 10, 1, MidpointRounding.AwayFromZero) + "折", 10, 6));
                sectionSummaryInfo.Blocks.Add(PrintPreviewWindow.createText("折扣：-" + Math.Round(totalPrice - totalItemPrice, 1, MidpointRounding.AwayFromZero) + "元", 10, 6));
            }
            else
            {
                sectionSummaryInfo.Blocks.Add(PrintPreviewWindow.createText("合计：" + totalReal + "元", 10, 6));
            }
            // A reduction line appears when payMoney differs from totalPrice, e.g. 100 and 95 give
            // 减免：-5元.
            if (totalPay != totalReal)
            {
                sectionSummaryInfo.Blocks.Add(PrintPreviewWindow.createText("减免：-" + (totalReal - totalPay) + "元", 10, 6));
            }
            sectionSummaryInfo.Blocks.Add(PrintPreviewWindow.createText("实收：" + totalPay + "元", 10, 6));
            var orderTime = DateUtils.ConvertLongDateTime((long)info["createTime"]);
            sectionSummaryInfo.Blocks.Add(PrintPreviewWindow.createText("时间：" + orderTime.ToString("yyyy-MM-dd HH:mm:ss"), 10, 6));
            sectionSummaryInfo.Blocks.Add(PrintPreviewWindow.createText("收银小票是购物凭证，请妥善保管", 10, 6));
            //填充头部信息
            var txtStoreName = doc.FindName("txtStoreName") as Run;
            // Without a non-null storeName the template's own text stays.
            if (R.RegisterInfo.ContainsKey("storeName") && R.RegisterInfo["storeName"] != null)
            {
                txtStoreName.Text = R.RegisterInfo["storeName"].ToString();
            }
            //填充会员信息
            var sectionMember = doc.FindName("sectionMember") as Section;
            var member = PrintPreviewWindow.createText("会员: " + (string)info["memberName"], 10, 6);
            var memberphone = (string)info["memberPhone"];
            // Only an 11-character phone is masked and appended, keeping the first three and last
            // four characters: 12345678901 becomes 123****8901; any other value leaves just the
            // name.
            if (!String.IsNullOrEmpty(memberphone) && memberphone.Length == 11)
            {
                member.Inlines.Add("(" + memberphone.Substring(0, 3) + "****" + memberphone.Substring(7, 4) + ")");
            }
            sectionMember.Blocks.Add(member);
        }
    }
}
