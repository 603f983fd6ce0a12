using System.IO;
using System.Linq;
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

    [Fact]
    public void RewardedAdReportsSuccess()
    {
        RewardAdResult result = null;
        Engine.Run(G.Ads.RewardAd.ProcessShow(r => result = r, "test"), () => result != null);
        Assert.True(result.IsSuccess);
    }

    [Fact]
    public void PurchaseAnswersUnpaid()
    {
        G.Init();
        PaymentResult result = null;
        G.Store.BuyItem(G.GameSettings.InAppProducts.First().Key, null, r => result = r);
        for (int i = 0; i < 30 && result == null; i++) UnityEngine.Player.Step();
        Assert.False(result.IsSuccess);
    }

    [Fact]
    public void SignInGivesTheLocalPlayer()
    {
        G.Init();
        var auth = new AuthResult();
        Engine.Run(G.Platform.ProcessAuth(ServiceType.Google, auth), () => auth.IsSuccess);
        var info = new SocialInfo();
        Engine.Run(G.Platform.ProcessGetSocialInfo(ServiceType.Google, info), () => info.Id != null);
        Assert.True(G.Platform.IsAuth(ServiceType.Google));
        Assert.False(string.IsNullOrEmpty(info.Name));
    }
}
