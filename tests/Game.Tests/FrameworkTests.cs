/*
 * Each test starts from a fresh install. The shop table loads into six typed rows. In the parser,
 * quoted fields keep their commas, doubled quotes and CRLF breaks, and an empty field stays empty.
 */
using System.IO;
using Xunit;

public class FrameworkTests
{
    public FrameworkTests() { Engine.Fresh(); }

    [Fact]
    public void CsvTableLoadsIntoItsDataClass()
    {
        var items = Global_Manager.LoadCSVDataList<ShopItemInfoData>("PropertyData/shopitem_res");
        Assert.Equal(6, items.Count);
        Assert.Contains(items, i => i.buyType == ShopItemType.Money && i.price == 1200);
        Assert.Contains(items, i => i.buyType == ShopItemType.Free_AD);
    }

    [Fact]
    public void CsvParserKeepsQuotedCommasQuotesAndLineBreaks()
    {
        var rows = new CsvParser().Parse(new StringReader("a,\"1,2,3\",\"say \"\"hi\"\"\"\r\n\"two\r\nlines\",,x\r\n"));
        Assert.Equal(new[] { "a", "1,2,3", "say \"hi\"" }, rows[0]);
        Assert.Equal(new[] { "two\r\nlines", "", "x" }, rows[1]);
        Assert.Equal(2, rows.Length);
    }
}
