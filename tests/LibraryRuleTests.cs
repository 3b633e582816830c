using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LibraryRuleTests : AppTest
{
    [Fact]
    public void ARListDropsItemsWithoutAnIdAndLooksInTheRecommendationsOnlyWhenAsked()
    {
        var list = JsonUtility.FromJson<ARList<ARItem>>(
            "{\"ARItemList\":[{\"arId\":0,\"name\":\"a\"},{\"arId\":-1,\"name\":\"b\"},{\"arId\":3,\"name\":\"小猫\"}],\"reARItemList\":[{\"arId\":2,\"name\":\"小狗\"}]}");
        // Of the three items only arId 3 is expected to survive parsing, so the items with ids 0
        // and -1 are dropped, while reARItemList is kept apart with arId 2.
        Assert.Equal(new[] { 3 }, list.ARItemList.Select(i => i.arId));
        Assert.Null(list.GetARItemById(0));
        Assert.Equal("小猫", list.GetARItemById(3, true).name);
        // Without the second argument the lookup ignores reARItemList, so arId 2 gives null here,
        // and passing true finds it there.
        Assert.Null(list.GetARItemById(2));
        Assert.Equal("小狗", list.GetARItemById(2, true).name);
    }

    [Fact]
    public void DownloaderCancelsASmallFileAPathOutsideTheSaveFolderAndAMissingFile()
    {
        OpenMain();
        Settle();
        string small = ServerFiles + "/bundles/small.ab";
        // A 100-byte file is served as a bundle to get the small-file cancel, and the finally
        // block deletes it again.
        File.WriteAllBytes(small, new byte[100]);
        try
        {
            var items = new[]
            {
                new ARItem { arId = 91, name = "small", targetImagePath = "/targets/2.png", bundlePath = "/bundles/small.ab", version = "1" },
                new ARItem { arId = 92, name = "outside", targetImagePath = "/targets/3.png", bundlePath = "/../zodiac.ab", version = "1" },
                new ARItem { arId = 93, name = "missing", targetImagePath = "/targets/4.png", bundlePath = "/bundles/missing.ab", version = "1" },
            };
            foreach (var item in items)
            {
                Manager.WebARList.Add(item);
                Manager.DownloadARBundle(item.arId, true);
            }
            // The loop waits until no item has a downloader left, and two more frames then pass
            // before the log is read.
            RunUntil(() => items.All(i => Manager.GetARBundleDownloader(i.arId) == null));
            Frames(2);
            // One cancel message is expected for each of the three items.
            Assert.Equal(3, Regex.Matches(Log, "The download is canceled or abort").Count);
            Assert.Contains("/bundles/missing.ab download error", Log);
            Assert.Contains("/../zodiac.ab is outside the save folder", Log);
            // Nothing may be left behind, neither the target images nor the bundles, and that
            // includes Saved + "../zodiac.ab" one folder above the save folder.
            foreach (var f in new[] { "targets/2.png", "targets/3.png", "targets/4.png", "bundles/small.ab", "bundles/missing.ab", "../zodiac.ab" })
                Assert.False(File.Exists(Saved + f), f);
            Assert.DoesNotContain(Manager.ARItems, i => i.arId > 90);
            Assert.DoesNotContain(SavedList(), i => i.arId > 90);
            // Id 99 was never added to the web list, so the call only logs an error and leaves no
            // downloader.
            Manager.DownloadARBundle(99, true);
            Assert.Contains("Download Error:arId 99 no such ARBundle", Log);
            Assert.Null(Manager.GetARBundleDownloader(99));
        }
        finally { File.Delete(small); }
    }

    [Fact]
    public void UpdateCheckListsOnlyChangedVersionsAWebListKeepsTheUpdateRowsAndAnUpdatingRowOnlyCancels()
    {
        // The saved list is the built-in item json plus 小狗 at version "1", with its bundle copied
        // in. The app therefore starts with items 1 and 2 stored locally, and the check is
        // expected to flag only 老鼠 (arId 1) as changed.
        var list = JsonUtility.FromJson<ARList<ARItem>>(File.ReadAllText(Application.dataPath + "/Resources/arItemJson.json"));
        list.Add(new ARItem { arId = 2, name = "小狗", targetImagePath = "/targets/2.png", bundlePath = "/bundles/2.ab", prefabPath = "dog", audioCnPath = "dog_cn", version = "1" });
        Directory.CreateDirectory(Saved + "bundles");
        File.Copy(ServerFiles + "/bundles/2.ab", Saved + "bundles/2.ab");
        File.WriteAllText(Saved + "ARListJson.json", EasyEncryption.Encrypt(JsonUtility.ToJson(list)));
        OpenMain();
        Assert.Equal(new[] { 1, 2 }, Manager.ARItems.Select(i => i.arId));
        Assert.Contains("1 ARItems need to be updated.", Log);
        RunUntil(() => Title() == "可更新资源");
        Assert.Equal(new[] { "老鼠" }, RowNames());
        Settle();
        // Loading the web list (4 items) afterwards must not replace the update panel's title or
        // rows.
        Manager.RefreshWebARList();
        RunUntil(() => Manager.WebARList.ARItemList.Count == 4);
        Frames(1);
        Assert.Equal("可更新资源", Title());
        Assert.Equal(new[] { "老鼠" }, RowNames());
        var row = Row("老鼠");
        Assert.Equal("更新", row.rightText.text);
        // While the update downloads, the thumbnail does nothing and the right button only cancels.
        row.rightBtn.onClick.Invoke();
        row.thumbnailBtn.onClick.Invoke();
        row.rightBtn.onClick.Invoke();
        // A single "删除AR资源包：1" line, with no "already downloading" message, shows that the middle
        // thumbnail tap did nothing. The second right-button tap only cancelled, leaving the icon
        // at noDownloaded and no downloader for arId 1.
        Assert.Equal(1, Count(Log, "删除AR资源包：1"));
        Assert.DoesNotContain("ARBundle have downloaded or downloading", Log);
        Assert.Equal("noDownloaded", row.downloadIcon.sprite.name);
        Assert.Null(Manager.GetARBundleDownloader(1));
    }

    [Fact]
    public void AnErrorListIsHandedOnButNotKeptAndAFailedSearchKeepsTheLastList()
    {
        OpenMain();
        Settle();
        string list = ARBundlePath.ARList, search = ARBundlePath.ARSearch;
        // This list carries code 500 and message "busy"; the handler is still expected to receive
        // it.
        File.WriteAllText(ServerFiles + "/busy.json", "{\"code\":500,\"message\":\"busy\",\"ARItemList\":[]}");
        ARList<ARItem> got = null;
        Action<ARList<ARItem>> take = l => got = l;
        Manager.OnWebARItemLoaded += take;
        try
        {
            ARBundlePath.ARList = ARBundlePath.RemoteHost + "/busy.json";
            Manager.RefreshWebARList(2);
            RunUntil(() => got != null);
            Assert.Equal("busy", got.message);
            got = null;
            ARBundlePath.ARList = list;
            Manager.RefreshWebARList(2);
            RunUntil(() => got != null);
            // With the normal address back, the same call hands on a list holding only arId 4.
            Assert.Equal(new[] { 4 }, got.ARItemList.Select(i => i.arId));
            got = null;
            ARBundlePath.ARSearch = ARBundlePath.RemoteHost + "/missing";
            Manager.SearchWebARListByName("小猫");
            // The search points at an address the server lacks. A second of frames then passes
            // with no list handed on and no exception logged, and item 4 from the last fetch is
            // still in the web list.
            var end = DateTime.UtcNow.AddSeconds(1);
            RunUntil(() => DateTime.UtcNow > end);
            Assert.Null(got);
            Assert.DoesNotContain("Exception", Log);
            Assert.True(Manager.WebARList.Contains(4));
        }
        finally
        {
            Manager.OnWebARItemLoaded -= take;
            ARBundlePath.ARList = list;
            ARBundlePath.ARSearch = search;
            File.Delete(ServerFiles + "/busy.json");
        }
    }

    [Fact]
    public void DeletingTheShownItemShowsAnotherWithItsTitleAndNarrationAndReportsTheDeleteOnce()
    {
        OpenMain();
        Settle();
        DownloadFromShop("小狗");
        DownloadFromShop("小猫");
        // After the two downloads, the next button moves the browser to arId 2 (小狗), so the delete
        // below removes the item on show.
        Tap("NextButton");
        Assert.Equal(2, Browser.CurrentARItem.arId);
        Tap("DescriptionButton");
        Tap("LocalButton");
        Frames(1);
        // 小狗 is deleted from its row in the local list, and the delete is confirmed with
        // YesButton.
        Row("小狗").rightBtn.onClick.Invoke();
        Tap("YesButton");
        ARItem shown = Browser.CurrentARItem;
        Assert.NotEqual(2, shown.arId);
        // The replacement item must bring its own model, title and narration clip, and the clip's
        // name starts with the prefab path and an underscore.
        Assert.Equal(shown.prefabPath + "(Clone)", Model());
        Assert.Equal(shown.name, TextOf("Title"));
        Assert.StartsWith(shown.prefabPath + "_", Audio.clip.name);
        // The switch caused by the delete leaves the description open: the UI took the report.
        Assert.NotNull(Find("IntroducePanel"));
        Assert.False(Browser.IsDeleteARItem());
        // An ordinary switch, unlike the one the delete caused, closes the description.
        Tap("NextButton");
        Assert.Null(Find("IntroducePanel"));
    }

    [Fact]
    public void SearchingALocalItemShowsItWithoutTheDownloadPanelAndEndsTheSearch()
    {
        OpenMain();
        Settle();
        DownloadFromShop("小狗");
        Assert.Equal(1, Browser.CurrentARItem.arId);
        // Ending the edit with a downloaded item's name runs the search, and the loop waits until
        // the browser shows arId 2.
        Type("SearchField", "小狗");
        RunUntil(() => Browser.CurrentARItem.arId == 2);
        Assert.Equal("dog(Clone)", Model());
        // The download panel exists but stays inactive, and no ShowPanel is active, because the
        // item is already local.
        Assert.False(Any("DownloadPanel").activeSelf);
        Assert.Null(Find("ShowPanel"));
        // The shop then lists all four web items under the online title, so the search no longer
        // filters the list.
        Tap("ShopButton");
        RunUntil(() => RowNames().Length == 4);
        Assert.Equal("在线资源", Title());
    }
}
